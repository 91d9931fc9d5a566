/*
 * Owns one native node reference kept in an eight-byte native cell. The handle is created in a
 * constructor, read through Instance and IsValid, and destroyed together with its cell on Dispose.
 * One constructor takes a new reference to an existing node; the other creates a new group.
 */
using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeGroup : IDisposable
    {
        /// <summary>
        /// Pointer to the native cell whose first eight bytes hold the node handle; it is null
        /// after release.
        /// </summary>
        private unsafe LcNwcGroup* m_data;

        #region Shell class support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool explicitDispose)
        {
            // Both branches destroy the native handle and free the cell.
            if (explicitDispose)
            {
                Destroy();
            }
            else
            {
                Destroy();
            }
        }

        private void Destroy()
        {
            Release();
        }

        private unsafe void Release()
        {
            LcNwcGroup* ptr = m_data;
            if (ptr != null)
            {
                // The handle is destroyed before the cell holding it is freed. Setting m_data to
                // null afterwards makes a repeated Dispose do nothing.
                LcNwc.LiNwcNodeDestroy(*((long*)ptr));
                LcNwc.delete(ptr, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            // Tests the handle stored inside the cell, not the cell pointer itself.
            bool valid = *((long*)m_data) != 0;
            GC.KeepAlive(this);
            return valid;
        }

        public unsafe LcNwcGroup* Instance()
        {
            // The returned pointer stays owned by this wrapper and must not be used after Dispose.
            return m_data;
        }

        public unsafe NativeGroup(LcNwcGroup* obj)
        {
            LcNwcGroup* cell = (LcNwcGroup*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {

                    // obj is read as a cell whose first eight bytes are a node handle; the new
                    // reference belongs to this wrapper.
                    LcNwcNode__Handle* handle = (LcNwcNode__Handle*)(*(long*)obj);
                    *(long*)cell = (long)LcNwc.LiNwcNodeCreateRef(handle);
                }
                ctor_finished = true;
            }

            finally
            {
                // If creating the reference throws, the cell is freed so it does not leak.
                if (!ctor_finished)
                {
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;

            GC.KeepAlive(this);
        }

        public unsafe NativeGroup()
        {
            // Same cell handling as above, but a new native group is created instead of
            // referencing an existing node.
            LcNwcGroup* cell = (LcNwcGroup*)LcNwc.@new(8);
            bool ctor_finished = false;

            try
            {
                if (cell != null)
                {
                    *(long*)cell = (long)LcNwc.LiNwcGroupCreate();
                }
                ctor_finished = true;
            }

            finally
            {
                if (!ctor_finished)
                {
                    LcNwc.delete(cell, 8ul);
                }
            }

            m_data = cell;
            GC.KeepAlive(this);
        }

        #endregion
    } // end of class NativeGroup
}
