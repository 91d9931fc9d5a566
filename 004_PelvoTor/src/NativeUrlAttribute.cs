using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeUrlAttribute : IDisposable
    {
        /// <summary>
        /// Only the dispose path and the accessors are shown; m_data is never set in this class.
        /// </summary>
        private unsafe LcNwcURLAttribute* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                Dispose2();
            }
            else
            {
                Dispose2();
            }
        }
        /// <summary>
        /// Releases the attribute and its cell once; a null m_data skips the work.
        /// </summary>
        private unsafe void Dispose2()
        {
            LcNwcURLAttribute* p1;

            LcNwcURLAttribute* ptr = m_data;
            if (ptr != null)
            {
                p1 = ptr;
                LcNwc.LiNwcAttributeDestroy(*((long*)p1));
                LcNwc.delete((void*)p1, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            uint ret;
            if ((*((long*)m_data)) != 0)

                ret = 1;
            else
                ret = 0;
            GC.KeepAlive(this);
            return ret != 0;
        }

        public unsafe LcNwcURLAttribute* Instance() { return m_data; }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    } // end of class NativeUrlAttribute
}
