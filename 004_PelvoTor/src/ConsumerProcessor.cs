using System;
using System.IO;

using Autodesk.Revit.DB;

namespace PelvoTor
{
   internal class ConsumerProcessor
   {
      private static Int32 s_itemsGuess;

      public static void Init(FileInfo srcFile)
      {
         // Estimates one item per 4500 bytes, rounded up; e.g. a 9001-byte file gives 3.
         s_itemsGuess = (Int32)Math.Ceiling((float)srcFile.Length / 4500.0);
      }

      unsafe public static void Process(Document doc, LcNwcScene__Handle* scene_handle)
      {
         // Items are processed before CleanUp.
         Consumer.GetConsumer().ProcessItems(doc, scene_handle);
         Consumer.GetConsumer().CleanUp();
      }

      public static Int32 GetItemsGuess()
      {
         return s_itemsGuess;
      }
   }
}
