/*
 * Wraps a native resizable control bar found by toolbar id and keeps one wrapper per bar id in a
 * static dictionary, so repeated GetById calls for a registered id return the same object. The
 * private constructor registers each new wrapper; Destroy unregisters it, destroys the bar and
 * restores its window. GC.KeepAlive keeps the wrapper reachable until a method's native work is
 * done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.OdViewDll
{
    public class DialogHandle
    {
        private unsafe HWND__* m_old_hwnd;
        private unsafe LcOmResizableControlBar* m_bar;

        public static unsafe DialogHandle GetById(ToolbarEnum id)
        {
            DialogHandle result = null;

            // A registered wrapper wins; only unregistered ids reach FindControlBar, and no bar
            // for the id yields null.
            if (DialogHandlesById.TryGetValue((int)id, out result))
                return result;

            LcOmResizableControlBar* bar = Native.FindControlBar((int)id);
            if (bar == null)
                return null;

            return new DialogHandle(bar);
        }

        public unsafe void Destroy()
        {
            // The registry entry goes first, so a later GetById wraps the id anew; the bar is
            // destroyed before its original window handle is put back.
            DialogHandlesById.Remove(Native.GetControlBarId(m_bar));
            Native.DestroyControlBar((CWnd*)m_bar);
            Native.RestoreControlBarWindow((CWnd*)m_bar, m_old_hwnd);
            GC.KeepAlive(this);
        }

        private static readonly Dictionary<int, DialogHandle> DialogHandlesById = new Dictionary<int, DialogHandle>();

        private unsafe DialogHandle(LcOmResizableControlBar* bar)
        {
            m_bar = bar;
            m_old_hwnd = null;

            int id = Native.GetControlBarId(m_bar);
            // Dictionary.Add throws ArgumentException on an id already present; GetById checks the
            // registry first, so it never reaches this for a registered id.
            DialogHandlesById.Add(id, this);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Walks up the parent chain from wnd, wnd itself included, and returns true on meeting
        /// from; a null wnd or reaching the top returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsChildOf(HWND__* wnd, HWND__* from)
        {
            if (wnd!=null)
            {
                do
                {
                    if (wnd == from)
                        return true;
                    
                    wnd = Native.GetParent(wnd);
                }
                while (wnd!=null);
            }

            GC.KeepAlive(this);
            return false;
        }


    }
}
