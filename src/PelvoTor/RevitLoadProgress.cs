/*
 * Forwards progress calls to a native progress handle, where every call does nothing if the handle
 * is null. The constructor stores whatever handle it is given, and each method then checks that
 * stored handle before passing its label, value, keep-going flag or sub-operation on.
 */
namespace PelvoTor
{
    /// <summary>
    /// Progress reported to the viewer's progress handle. Without a handle the load keeps going and
    /// reports nowhere.
    /// </summary>
    unsafe class RevitLoadProgress : RevitProgress
    {
        LcNwcProgress__Handle* m_progress;

        public RevitLoadProgress(LcNwcProgress__Handle* progress)
        {
            m_progress = progress;
        }

        public override void SetProgressLabel(string str)
        {
            if (m_progress != null)
                fixed (char* label = str)
                    Module1.LiNwcProgressSetLabel(m_progress, label);
        }

        public override void SetProgress(double val)
        {
            if (m_progress != null)
                Module1.LiNwcProgressSetProgress(m_progress, val);
        }

        public override void SetKeepGoing(bool going)
        {
            if (m_progress != null)
                Module1.LiNwcProgressSetKeepGoing(m_progress, going);
        }

        public override bool GetKeepGoing()
        {
            // With no handle this always reports true, so a load is never stopped from here.
            return m_progress == null || Module1.LiNwcProgressGetKeepGoing(m_progress);
        }

        /// <summary>
        /// The percent and the message pointer are passed on unchanged.
        /// </summary>
        public override void BeginSubOp(float percent, char* msg)
        {
            if (m_progress != null)
                Module1.LiNwcProgressBeginSubOp(m_progress, percent, msg);
        }

        public override void EndSubOp()
        {
            if (m_progress != null)
                Module1.LiNwcProgressEndSubOp(m_progress);
        }
    }
}
