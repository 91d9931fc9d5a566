/*
 * An abstract check for auto-save file names with one process-wide instance held in Instance. An
 * implementation may rewrite the name through the ref parameter and returns Ignore, SaveRenamed or
 * Cancel.
 */
using System;

namespace Autodesk.Pelvotor.OdViewDll
{
    public abstract class FilenameCheck
    {
        public enum CheckResult
        {
            Ignore,
            SaveRenamed,
            Cancel
        }

        // Methods
        public abstract CheckResult CheckForAutoSaveName(ref String filename);

        /// <summary>
        /// Null until assigned, since the static field starts at its default.
        /// </summary>
        public static FilenameCheck Instance
        {
            get
            {
                return FilenameCheck.s_check;
            }
            set
            {
                FilenameCheck.s_check = value;
            }
        }

        // Fields
        private static FilenameCheck s_check;
    }
}
