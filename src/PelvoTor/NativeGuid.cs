using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeGuid : IDisposable
    {
        private unsafe LcNwcGuid* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                Release();
            }
            else
            {
                Release();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Makes a full copy of the GUID, not a reference, and destroys that copy on dispose.
        /// </summary>
        public unsafe NativeGuid(LcNwcGuid* obj)
        {
            LcNwcGuid* e1 = (LcNwcGuid*)LcNwc.@new(8);
            bool ctor_finished = false;
            LcNwcGuid* e2;

            try
            {
                if (e1 != null)
                {
                    LcNwcGuid__Handle* h0 = (LcNwcGuid__Handle*)(*(long*)obj);
                    *(long*)e1 = (long)LcNwc.LiNwcGuidCreateCopy(h0);
                    e2 = (LcNwcGuid*)e1;
                    ctor_finished = true;
                }
                else
                {
                    e2 = null;
                    ctor_finished = true;
                }
            }

            finally
            {
                if (!ctor_finished)
                {
                    LcNwc.delete(e1, 8ul);
                }
            }

            m_data = e2;

            GC.KeepAlive(this);
        }
        private unsafe void Release()
        {
            LcNwcGuid* p1;

            LcNwcGuid* ptr = m_data;
            if (ptr != null)
            {
                p1 = ptr;
                // GUIDs are released with their own destroy call, not the attribute one.
                LcNwc.LiNwcGuidDestroy(*((long*)p1));
                LcNwc.delete((void*)p1, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            uint ret;
            // Reads through m_data without a null check, so it must not be called after Dispose.
            if ((*((long*)m_data)) != 0)

                ret = 1;
            else
                ret = 0;
            GC.KeepAlive(this);
            return ret != 0;
        }

        public unsafe LcNwcGuid* Instance()
        {
            return m_data;
        }
        #endregion
    } // end of class NativeGuid
}
