using System;

namespace PelvoTor
{
    // auto created shell class
    class NativePropertyAttribute : IDisposable
    {
        private unsafe LcNwcPropertyAttribute* m_data;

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
        /// Wraps a new reference to the attribute; disposing this object releases only that
        /// reference.
        /// </summary>
        public unsafe NativePropertyAttribute(LcNwcPropertyAttribute* obj)
        {
            LcNwcPropertyAttribute* e1 = (LcNwcPropertyAttribute*)LcNwc.@new(8);
            bool ctor_finished = false;
            LcNwcPropertyAttribute* e2;

            try
            {
                if (e1 != null)
                {
                    LcNwcAttribute__Handle* h0 = (LcNwcAttribute__Handle*)(*(long*)obj);
                    *(long*)e1 = (long)LcNwc.LiNwcAttributeCreateRef(h0);
                    e2 = (LcNwcPropertyAttribute*)e1;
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
        /// Releases the reference and frees the cell once; later calls see a null pointer and do
        /// nothing.
        /// </summary>
        private unsafe void Release()
        {
            LcNwcPropertyAttribute* p1;

            LcNwcPropertyAttribute* ptr = m_data;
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
            // Reads through m_data without a null check, so it must not be called after Dispose.
            if ((*((long*)m_data)) != 0)

                ret = 1;
            else
                ret = 0;
            GC.KeepAlive(this);
            return ret != 0;
        }

        public unsafe LcNwcPropertyAttribute* Instance() { return m_data; }
        #endregion
    } // end of class NativePropertyAttribute
}
