using System;
using System.Windows.Forms;

namespace Autodesk.Pelvotor.OdViewDll
{
    /// <summary>
    /// For its scope the main frame is modal: the main form and the app frame take no input. Nested
    /// scopes share one modal state, which ends when the last open scope is disposed.
    /// </summary>
    public partial class MakeFrameModal : IDisposable
    {
        private static int s_depth;
        private static Form s_form;
        private bool m_active;

        public unsafe MakeFrameModal()
        {
            m_active = true;
            if (s_depth++ == 0)
            {
                s_form = OdViewFrame.MainForm;
                if (s_form != null)
                    s_form.Enabled = false;
                Module1.DisableAppFrame(null);
            }
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            // The modal state ends once, however often Dispose runs.
            if (!m_active)
                return;
            m_active = false;
            if (--s_depth == 0)
            {
                Module1.EnableAppFrame(null);
                // From the finalizer the form is re-enabled on its own thread.
                Form form = s_form;
                s_form = null;
                if (form != null && disposing)
                    form.Enabled = true;
                else if (form != null && form.IsHandleCreated)
                    form.BeginInvoke((MethodInvoker)(() => form.Enabled = true));
            }
        }

        ~MakeFrameModal()
        {
            Dispose(false);
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer is suppressed because Dispose(true) has already
        /// cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
