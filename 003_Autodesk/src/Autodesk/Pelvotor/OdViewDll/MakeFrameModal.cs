using System;
using System.Windows.Forms;

namespace Autodesk.Pelvotor.OdViewDll
{
    /// <summary>
    /// For its scope the main frame is modal: the main form and the app frame take no input. Nested
    /// scopes share one modal state, which ends when the outermost scope is disposed.
    /// </summary>
    public partial class MakeFrameModal : IDisposable
    {
        private static int s_depth;
        private bool m_active;
        private Form m_form;

        public unsafe MakeFrameModal()
        {
            m_active = true;
            if (s_depth++ == 0)
            {
                m_form = OdViewFrame.MainForm;
                if (m_form != null)
                    m_form.Enabled = false;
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
                if (m_form != null && disposing)
                    m_form.Enabled = true;
                else if (m_form != null && m_form.IsHandleCreated)
                    m_form.BeginInvoke((MethodInvoker)(() => m_form.Enabled = true));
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
