/*
 * Times one labelled step at a time with a shared static stopwatch. Start resets it and Stop
 * writes the elapsed time to the console, so overlapping timings overwrite each other.
 */
using System;
using System.Diagnostics;

namespace PelvoTor
{
   internal class TimingReporter
   {
      private static Stopwatch m_timer = new Stopwatch();
      private static string m_message;

      public static void Start(string message)
      {
         m_message = message;
         m_timer.Restart();
      }

      public static void Stop()
      {
         m_timer.Stop();
         Console.WriteLine("TIMING: " + m_message + " - " + m_timer.Elapsed.ToString() + " (" + m_timer.Elapsed.TotalSeconds + "s)");
      }
   }
}
