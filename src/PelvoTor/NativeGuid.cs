/*
 * Owns one native GUID handle kept in an eight-byte native cell. The constructor fills the cell
 * from another GUID cell, and Release destroys the handle and frees the cell.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeGuid : IDisposable
    {
        /// <summary>
        /// Cell holding the GUID handle; it is null once released.
        /// </summary>
        private unsafe LcNwcGuid* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                // Both branches perform the same release.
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
        public unsafe NativeGuid(LcNwcGuid* obj)
        {
            LcNwcGuid* cell = (LcNwcGuid*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {
                    // Calls the GUID copy function on the handle read from obj, rather than a
                    // reference function.
                    LcNwcGuid__Handle* handle = (LcNwcGuid__Handle*)(*(long*)obj);
                    *(long*)cell = (long)LcNwc.LiNwcGuidCreateCopy(handle);
                }
                ctor_finished = true;
            }

            finally
            {
                // Frees the cell if the copy throws.
                if (!ctor_finished)
                {
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;

            GC.KeepAlive(this);
        }
        private unsafe void Release()
        {
            LcNwcGuid* ptr = m_data;
            if (ptr != null)
            {
                // The handle is destroyed before its cell is freed, and clearing m_data makes a
                // second release a no-op.
                LcNwc.LiNwcGuidDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Reads the handle inside the cell; this is the value callers should test.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        public unsafe LcNwcGuid* Instance()
        {
            return m_data;
        }
        #endregion
    } // end of class NativeGuid
}
