/*
 * Owns one native material reference kept in an eight-byte native cell. It is built from an
 * existing material cell through the generic attribute reference call, and released through the
 * generic attribute destroy call.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeMaterial : IDisposable
    {
        /// <summary>
        /// Cell holding the attribute handle; it is null after release.
        /// </summary>
        private unsafe LcNwcMaterial* m_data;

        #region Shell class support
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            if (explicitDispose)
            {
                // Both branches release the same way.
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
        private unsafe void Release()
        {
            LcNwcMaterial* ptr = m_data;
            if (ptr != null)
            {
                // The handle is destroyed before the cell is freed, and the pointer is cleared so
                // a repeated Dispose does nothing.
                LcNwc.LiNwcAttributeDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Tests the handle stored in the cell, not the cell address.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        public unsafe LcNwcMaterial* Instance()
        {
            return m_data;
        }

        public unsafe NativeMaterial(LcNwcMaterial* obj)
        {
            LcNwcMaterial* cell = (LcNwcMaterial*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {
                    // The material handle is cast to the generic attribute handle because
                    // references are created through the attribute API.
                    LcNwcAttribute__Handle* handle = (LcNwcAttribute__Handle*)(*(long*)obj);
                    *(long*)cell = (long)LcNwc.LiNwcAttributeCreateRef(handle);
                }
                ctor_finished = true;
            }

            finally
            {
                if (!ctor_finished)
                {
                    // Frees the cell when creating the reference throws.
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;

            GC.KeepAlive(this);
        }
        #endregion
    } // end of class NativeMaterial
}
