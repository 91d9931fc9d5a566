/*
 * Keeps process-wide export state in a single private instance: the progress reporter, the state
 * dictionary, a native parameters pointer and the collected warnings, all read and replaced
 * through static methods. Replacing the progress reporter or the state dictionary disposes the
 * previous one, while the parameters pointer is only overwritten and never freed here. Reset drops
 * all four so that another export can begin.
 */
using System;
using System.Collections.Generic;

namespace PelvoTor
{
    class ExporterStates
    {
        public static RevitProgress GetProgress()
        {
            return theStates.m_progress;
        }

        public static void SetProgress(RevitProgress progress)
        {
            // The reporter is disposed only when it implements IDisposable; null and
            // non-disposable values are simply replaced.
            var progressPrev = theStates.m_progress;
            (progressPrev as IDisposable)?.Dispose();
            theStates.m_progress = progress;
        }

        public static StateDictionary GetStates()
        {
            return theStates.m_states;
        }

        public static void SetStates(StateDictionary states)
        {
            theStates.m_states?.Dispose();
            theStates.m_states = states;
        }

        public static unsafe LcIFCRCEParameters* GetParameters()
        {
            return theStates.m_parameters;
        }

        public static unsafe void SetParameters(LcIFCRCEParameters* @params)
        {
            theStates.m_parameters = @params;
        }

        public static IEnumerable<RevitWarning> GetWarnings()
        {
            return theStates.m_warnings.Warnings();
        }

        public static void AddWarning(string message, Autodesk.Revit.DB.Element element)
        {
            theStates.m_warnings.AddWarning(message, element);
        }

        /// <summary>
        /// Passing null to the setters disposes the current progress reporter and state dictionary.
        /// Warnings are cleared, but the list object itself is kept.
        /// </summary>
        public static unsafe void Reset()
        {
            ExporterStates.SetProgress(null);
            ExporterStates.SetStates(null);
            theStates.m_parameters = null;
            theStates.m_warnings.ClearWarnings();
        }

        private ExporterStates()
        {
            m_warnings = new RevitWarnings();
        }

        /// <summary>
        /// Created when the type is first used, so the warnings list exists before any call.
        /// </summary>
        private static ExporterStates theStates = new ExporterStates();

        private RevitProgress m_progress;
        private StateDictionary m_states;
        private RevitWarnings m_warnings;

        private unsafe LcIFCRCEParameters* m_parameters;
    }
}
