/*
 * Owns one native URL attribute reference inside an eight-byte native cell. It is made from an
 * existing URL cell by the generic attribute reference call and freed on Dispose by the matching
 * destroy call.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeUrlAttribute : IDisposable
    {
        /// <summary>
        /// Cell holding the URL attribute handle; it is null once released.
        /// </summary>
        private unsafe LcNwcURLAttribute* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                // Both branches run the same release.
                Release();
            }
            else
            {
                Release();
            }
        }
        private unsafe void Release()
        {
            LcNwcURLAttribute* ptr = m_data;
            if (ptr != null)
            {
                // The handle is destroyed first, then its cell is freed. The null assignment keeps
                // a repeated Dispose from touching freed memory.
                LcNwc.LiNwcAttributeDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Tests the stored handle rather than the cell address.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        public unsafe LcNwcURLAttribute* Instance() { return m_data; }

        /// <summary>
        /// Holds its own reference to the URL attribute, released on Dispose.
        /// </summary>
        public unsafe NativeUrlAttribute(LcNwcURLAttribute* obj)
        {
            LcNwcURLAttribute* cell = (LcNwcURLAttribute*)LcNwc.@new(8);
            bool ctor_finished = false;
            try
            {
                if (cell != null)
                    *(long*)cell = (long)LcNwc.LiNwcAttributeCreateRef((LcNwcAttribute__Handle*)(*(long*)obj));
                ctor_finished = true;
            }
            finally
            {
                // Frees the cell if taking the reference throws.
                if (!ctor_finished)
                    LcNwc.delete(cell, 8ul);
            }
            m_data = cell;
            GC.KeepAlive(this);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    } // end of class NativeUrlAttribute
}
