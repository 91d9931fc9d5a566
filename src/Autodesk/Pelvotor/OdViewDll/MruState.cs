namespace Autodesk.Pelvotor.OdViewDll
{
    /// <summary>
    /// Static state for the recent-files list. Init (run by InitDll.Init) must attach the list before
    /// Add, Count, GetAt or pinning are used, or those calls throw NullReferenceException.
    /// </summary>
    public class MruState
    {
        private static Autodesk.Pelvotor.Gui.Command.MRUFileList m_mru_file_list;
        private static unsafe sbyte* s_num_mru_file_set;
        private static unsafe sbyte* s_num_mru_files;
        /// <summary>
        /// Nesting counter: each DisableMRU needs a matching EnableMRU. Adds resume only when the
        /// count returns to zero.
        /// </summary>
        private static int m_mru_disable_count;

        public MruState()
        {
            //empty
        }

        /// <summary>
        /// Attaches the list and the names of its options (whether the number of files is set, and
        /// the number). The names stay allocated for the life of the process.
        /// </summary>
        internal static unsafe void Init(Autodesk.Pelvotor.Gui.Command.MRUFileList list, string numFilesSetOption, string numFilesOption)
        {
            m_mru_file_list = list;
            if (s_num_mru_files == null)
            {
                s_num_mru_file_set = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(numFilesSetOption).ToPointer();
                s_num_mru_files = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(numFilesOption).ToPointer();
            }
        }

        /// <summary>
        /// Reads the option each time. This value can differ from the list's MaxLength until
        /// ReadOption runs again.
        /// </summary>
        public static unsafe int MaxFiles
        {
            get
            {
                return NativeMethods.AdUIReadIntOption(s_num_mru_files);
            }
        }

        public static void Add(string file)
        {
            if (!(m_mru_disable_count > 0))
            {
                string filePath = file;
                Autodesk.Pelvotor.Api.Interop.LcGrInterface grInterface = Autodesk.Pelvotor.Api.Interop.LcGrInterface.Instance;
                if (grInterface != null)
                {
                    // The path is stored without version information when the graphics interface
                    // is available. Otherwise the path is stored as given.
                    grInterface.ToUnversionedUri(file, ref filePath);
                }

                m_mru_file_list.Add(filePath);
            }
        }

        public static int Count
        {
            get
            {
                return m_mru_file_list.Count;
            }
        }

        public static string GetAt(int idx)
        {
            return m_mru_file_list.GetAt(idx);
        }

        public static bool IsMRUDisabled()
        {
            return m_mru_disable_count > 0;
        }

        public static void DisableMRU()
        {
            m_mru_disable_count++;
        }

        public static void EnableMRU()
        {
            // Nothing stops the count going below zero. An extra Enable leaves later Disable calls
            // needing one more to take effect.
            m_mru_disable_count--;
        }

        public static unsafe void ReadOption()
        {
            int num_mru = NativeMethods.AdUIReadIntOption(s_num_mru_files);
            // Applies the stored option to the live list, so a changed option takes effect only
            // after ReadOption is called.
            m_mru_file_list.MaxLength = num_mru;
        }

        public static bool GetIsPinned(string path)
        {
            return m_mru_file_list.GetIsPinned(path);
        }

        public static void SetIsPinned(string path, bool value)
        {
            m_mru_file_list.SetIsPinned(path, value);
        }
    }
}
