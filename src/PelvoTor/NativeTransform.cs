using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeTransform : IDisposable
    {
        private unsafe LcNwcTransform* m_data;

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
        /// Holds its own reference to the transform attribute, released on Dispose.
        /// </summary>
        public unsafe NativeTransform(LcNwcTransform* obj)
        {
            LcNwcTransform* e1 = (LcNwcTransform*)LcNwc.@new(8);
            bool ctor_finished = false;
            LcNwcTransform* e2;

            try
            {
                if (e1 != null)
                {
                    LcNwcAttribute__Handle* h0 = (LcNwcAttribute__Handle*)(*(long*)obj);
                    *(long*)e1 = (long)LcNwc.LiNwcAttributeCreateRef(h0);
                    e2 = (LcNwcTransform*)e1;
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
        /// <summary>
        /// Destroys the reference, then frees the eight-byte cell; running it again does nothing.
        /// </summary>
        private unsafe void Release()
        {
            LcNwcTransform* p1;

            LcNwcTransform* ptr = m_data;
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

        public unsafe LcNwcTransform* Instance() { return m_data; }
        #endregion
    } // end of class NativeTransform
}
