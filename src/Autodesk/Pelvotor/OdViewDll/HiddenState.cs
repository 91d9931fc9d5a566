/*
 * Reports a hidden start when the native start-hidden flag is set or Native reports a hidden start
 * was requested.
 */
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class HiddenState
    {
        // Attributes
        public static bool StartHidden
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Native.StartHiddenFlag || Native.IsStartHiddenRequested();
            }
        }
    }
}
