using System;

namespace PelvoTor
{
    // auto created shell class
    class NativeGroup : IDisposable
    {
        /// <summary>
        /// Owns an eight-byte native cell that holds the node handle.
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

        /// <summary>
        /// Destroys the node, then frees the cell; clearing m_data makes repeated calls do nothing.
        /// </summary>
        private unsafe void Release()
        {
            LcNwcGroup* p1;

            LcNwcGroup* ptr = m_data;
            if (ptr != null)
            {
                p1 = ptr;
                LcNwc.LiNwcNodeDestroy(*((long*)p1));
                LcNwc.delete((void*)p1, 8ul);
                m_data = null;
            }


            GC.KeepAlive(this);
        }

        public unsafe bool IsValid()
        {
            uint ret;
            // Dereferences m_data without a null check, so only call this while the cell is
            // allocated.
            if ((*((long*)m_data)) != 0)

                ret = 1;
            else
                ret = 0;
            GC.KeepAlive(this);
            return ret != 0;
        }

        public unsafe LcNwcGroup* Instance()
        {
            return m_data;
        }

        /// <summary>
        /// Creates a new reference to the node passed in, so this wrapper releases only its own
        /// reference.
        /// </summary>
        public unsafe NativeGroup(LcNwcGroup* obj)
        {
            LcNwcGroup* e1 = (LcNwcGroup*)LcNwc.@new(8);
            bool ctor_finished = false;
            LcNwcGroup* e2;

            try
            {
                if (e1 != null)
                {

                    LcNwcNode__Handle* h0 = (LcNwcNode__Handle*)(*(long*)obj);
                    *(long*)e1 = (long)LcNwc.LiNwcNodeCreateRef(h0);
                    e2 = (LcNwcGroup*)e1;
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
                // Frees the cell when reference creation throws, so it is not leaked.
                if (!ctor_finished)
                {
                    LcNwc.delete(e1, 8ul);
                }
            }

            m_data = e2;

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Creates a fresh native group and owns it.
        /// </summary>
        public unsafe NativeGroup()
        {
            LcNwcGroup* e1 = (LcNwcGroup*)LcNwc.@new(8);
            bool ctor_finished = false;
            LcNwcGroup* e2;

            try
            {
                if (e1 != null)
                {
                    *(long*)e1 = (long)LcNwc.LiNwcGroupCreate();

                    e2 = (LcNwcGroup*)e1;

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

        #endregion
    } // end of class NativeGroup
}
