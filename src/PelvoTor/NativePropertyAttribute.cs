/*
 * Owns one native property-attribute reference held in an eight-byte native cell. The constructor
 * adds a reference through the generic attribute API, and Release destroys that reference and
 * frees the cell.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativePropertyAttribute : IDisposable
    {
        /// <summary>
        /// Native cell holding the handle; it is null after release.
        /// </summary>
        private unsafe LcNwcPropertyAttribute* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                // Each branch performs the same release.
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
        public unsafe NativePropertyAttribute(LcNwcPropertyAttribute* obj)
        {
            LcNwcPropertyAttribute* cell = (LcNwcPropertyAttribute*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {
                    // Handled as a generic attribute, so the same reference call serves materials,
                    // transforms and URLs.
                    LcNwcAttribute__Handle* handle = (LcNwcAttribute__Handle*)(*(long*)obj);
                    *(long*)cell = (long)LcNwc.LiNwcAttributeCreateRef(handle);
                }
                ctor_finished = true;
            }

            finally
            {
                if (!ctor_finished)
                {
                    // When creating the reference throws, the cell allocated above is freed.
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;

            GC.KeepAlive(this);
        }
        private unsafe void Release()
        {
            LcNwcPropertyAttribute* ptr = m_data;
            if (ptr != null)
            {
                // The handle is destroyed before its cell is freed; the null assignment after it
                // makes a later Dispose harmless.
                LcNwc.LiNwcAttributeDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Checks the stored handle, which is zero when no attribute is held.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        /// <summary>
        /// Returns the cell pointer, which this wrapper still owns.
        /// </summary>
        public unsafe LcNwcPropertyAttribute* Instance() { return m_data; }
        #endregion
    } // end of class NativePropertyAttribute
}
