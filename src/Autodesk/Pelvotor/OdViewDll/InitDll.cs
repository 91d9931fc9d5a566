using System.Runtime.InteropServices;
using Autodesk.Pelvotor.Gui.Command;
using Autodesk.Pelvotor.Gui.ToolkitWrappers;


namespace Autodesk.Pelvotor.OdViewDll
{
    public class InitDll
    {
        public static void DummyInit()
        {
        }

        /// <summary>
        /// Brings the bridge up: creates the main form with its status-bar panes, hands it to
        /// OdViewFrame, StatusBar and MainWindowBridge, attaches the recent-files list, sets the
        /// app-frame globals and runs the start-up routine, if one is set.
        /// </summary>
        public static unsafe NWForm Init()
        {
            NWForm form = new NWForm();
            OdViewFrame.MainForm = form;
            StatusBar.Create(form);
            MainWindowBridge.InitMainWindow(form);
            MruState.Init(new MRUFileList(), MruNumFilesSetOption, MruNumFilesOption);
            AppFrameBridge.AppFrameInitialize((HWND__*)form.Handle.ToPointer());

            StackOverflowProtectedStartup startup = StackOverflowProtectedStartup.m_startup;
            // The routine runs on the caller's thread, the main form's, so it can show the form.
            if (startup != null)
                startup.Run();

            s_init = true;
            return form;
        }

        /// <summary>
        /// The end of Init: the app frame is terminated, the globals are cleared and the main form
        /// is closed.
        /// </summary>
        public static unsafe void Term()
        {
            if (!s_init)
                return;
            s_init = false;
            AppFrameBridge.AppFrameTerminate();
            AppFrameBridgeGlobals.appFrame = null;
            AppFrameBridgeGlobals.hWndMainFrame = null;
            System.Windows.Forms.Form form = OdViewFrame.MainForm;
            MainWindowBridge.InitMainWindow(null);
            StatusBar.Create(null);
            OdViewFrame.MainForm = null;
            if (form != null)
                form.Dispose();
        }

        // Methods
        public static unsafe void WaitForAuthorization()
        {
            // Blocks on the native authorisation wait for the current application object.
            Native.WaitForAuthorization(Native.GetApp());
        }

        public static void SetAutoCache([MarshalAs(UnmanagedType.U1)] bool b)
        {
            // Cache reading and writing are always switched together to the same value.
            Native.SetAutoCacheRead(b);
            Native.SetAutoCacheWrite(b);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsInit()
        {
            // True between Init and Term.
            return s_init;
        }

        // Fields
        public static int create_count = 1;
        private const string MruNumFilesSetOption = "Interface.RecentFiles.NumberSet";
        private const string MruNumFilesOption = "Interface.RecentFiles.Number";
        private static unsafe CWnd* s_top_frame = null;
        private static bool s_init = false;
    }
}
