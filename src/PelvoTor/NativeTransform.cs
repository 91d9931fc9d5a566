/*
 * Owns one native transform reference held in an eight-byte native cell. It is created from an
 * existing transform cell by the generic attribute reference call, exposed through Instance, and
 * destroyed on Dispose along with its cell.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeTransform : IDisposable
    {
        /// <summary>
        /// Native cell holding the transform handle; it is null after release.
        /// </summary>
        private unsafe LcNwcTransform* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                // Both branches release identically.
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
            LcNwcTransform* cell = (LcNwcTransform*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {
                    // The transform handle is read from the first eight bytes of obj and cast to
                    // the generic attribute handle.
                    LcNwcAttribute__Handle* handle = (LcNwcAttribute__Handle*)(*(long*)obj);
                    *(long*)cell = (long)LcNwc.LiNwcAttributeCreateRef(handle);
                }
                ctor_finished = true;
            }

            finally
            {
                if (!ctor_finished)
                {
                    // The cell is freed if creating the reference fails with an exception.
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;

            GC.KeepAlive(this);
        }
        private unsafe void Release()
        {
            LcNwcTransform* ptr = m_data;
            if (ptr != null)
            {
                // Destroying the handle comes before freeing its cell; clearing m_data turns a
                // second release into a no-op.
                LcNwc.LiNwcAttributeDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Tests the handle inside the cell, not the cell pointer.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        /// <summary>
        /// The returned pointer stays owned by this wrapper and becomes invalid after Dispose.
        /// </summary>
        public unsafe LcNwcTransform* Instance() { return m_data; }
        #endregion
    } // end of class NativeTransform
}
