using System.Runtime.InteropServices;


namespace Autodesk.Pelvotor.OdViewDll
{
    public class InitDll
    {
        public static void DummyInit()
        {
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
            // Reports s_init, which nothing shown here ever sets to true.
            return s_init;
        }

        // Fields
        public static int create_count = 1;
        private static unsafe CWnd* s_top_frame = null;
        private static bool s_init = false;
    }
}
