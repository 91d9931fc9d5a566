/*
 * Wraps native export handles in disposable managed objects, one class per native kind: group,
 * node, material, Autodesk material, transform, URL attribute and GUID. Each class allocates its
 * own 8-byte native holder and stores in it a handle it creates: a new reference to the handle
 * read from the given object, a GUID copy, or for the default group constructor a new empty group.
 * Release destroys that handle, frees the holder and nulls the field; IsValid tests whether the
 * stored handle is nonzero, and Instance exposes the holder, which stays owned by the wrapper.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace ZalneRex
{
    public class NwcGroupHandle : IDisposable
    {
        /// <summary>
        /// Points to an 8-byte holder whose only content is the native node handle.
        /// </summary>
        private unsafe LcNwcGroup* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Runs the same release for either disposing value, and a repeat call does nothing
            // because the field is nulled.
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcGroupHandle(LcNwcGroup* obj)
        {
            // The holder is allocated before the native reference exists, so it must be freed by
            // hand if creating the reference fails.
            LcNwcGroup* holder = (LcNwcGroup*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    // The first 8 bytes of obj hold its node handle; a new reference to it is
                    // created, so the caller's object and this wrapper each hold their own
                    // reference.
                    LcNwcNode__Handle* nodeHandle = *(LcNwcNode__Handle**) obj;
                    *(LcNwcNode__Handle**) holder = Module1.LiNwcNodeCreateRef(nodeHandle);
                }
                flag = true;
            }
            finally
            {
                // Reached only when the reference call throws; freeing the holder here keeps it
                // from leaking, and m_data is never assigned.
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            // If the allocation returned null, no handle is created and m_data ends up null.
            this.m_data = holder;
            // Keeps this object reachable until the native work above is finished.
            GC.KeepAlive(this);
        }
        // Constructor.
        public unsafe NwcGroupHandle()
        {
            LcNwcGroup* holder = (LcNwcGroup*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                    *(LcNwcNode__Handle**) holder = Module1.LiNwcGroupCreate();
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcGroup* holder = this.m_data;
            if (holder != null)
            {
                // The native handle is destroyed before the holder that stores it is freed;
                // reversing the order would read freed memory.
                Module1.LiNwcNodeDestroy(*(LcNwcNode__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                // Nulling makes later Dispose calls do nothing.
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            // Reads the handle stored in the holder; zero means no native object was created or
            // referenced.
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        /// <summary>
        /// Returns the holder itself, which is freed on Dispose, so the pointer must not be used
        /// after that.
        /// </summary>
        public unsafe LcNwcGroup* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Same holder scheme as NwcGroupHandle, for a node, but it has no constructor that creates a
    /// new node.
    /// </summary>
    public class NwcNodeHandle : IDisposable
    {
        private unsafe LcNwcNode* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcNodeHandle(LcNwcNode* obj)
        {
            LcNwcNode* holder = (LcNwcNode*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    // Copies no node data; only the reference count of the shared native node
                    // changes.
                    LcNwcNode__Handle* nodeHandle = *(LcNwcNode__Handle**) obj;
                    *(LcNwcNode__Handle**) holder = Module1.LiNwcNodeCreateRef(nodeHandle);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcNode* holder = this.m_data;
            if (holder != null)
            {
                // Drops this wrapper's node reference; the referenced node is shared with the
                // object it came from.
                Module1.LiNwcNodeDestroy(*(LcNwcNode__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        /// <summary>
        /// Valid only until Dispose frees the holder.
        /// </summary>
        public unsafe LcNwcNode* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Holds a material attribute; attributes use the attribute reference and destroy calls instead
    /// of the node ones.
    /// </summary>
    public class NwcMaterialHandle : IDisposable
    {
        private unsafe LcNwcMaterial* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcMaterialHandle(LcNwcMaterial* obj)
        {
            LcNwcMaterial* holder = (LcNwcMaterial*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    // The handle is read as an attribute handle from the first 8 bytes of obj, and
                    // a new reference to it is created.
                    LcNwcAttribute__Handle* attributeHandle = *(LcNwcAttribute__Handle**) obj;
                    *(LcNwcAttribute__Handle**) holder = Module1.LiNwcAttributeCreateRef(attributeHandle);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcMaterial* holder = this.m_data;
            if (holder != null)
            {
                // Must pair with LiNwcAttributeCreateRef; using the node destroy call here would
                // mismatch the kind of handle.
                Module1.LiNwcAttributeDestroy(*(LcNwcAttribute__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        public unsafe LcNwcMaterial* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Same attribute-based holder as NwcMaterialHandle, for the Autodesk material kind.
    /// </summary>
    public class NwcAutodeskMaterialHandle : IDisposable
    {
        private unsafe LcNwcAutodeskMaterial* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcAutodeskMaterialHandle(LcNwcAutodeskMaterial* obj)
        {
            LcNwcAutodeskMaterial* holder = (LcNwcAutodeskMaterial*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    LcNwcAttribute__Handle* attributeHandle = *(LcNwcAttribute__Handle**) obj;
                    *(LcNwcAttribute__Handle**) holder = Module1.LiNwcAttributeCreateRef(attributeHandle);
                }
                flag = true;
            }
            finally
            {
                // Only an exception from the reference call leaves the flag false.
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcAutodeskMaterial* holder = this.m_data;
            if (holder != null)
            {
                // Destroys this wrapper's attribute reference before the holder that stores it is
                // freed.
                Module1.LiNwcAttributeDestroy(*(LcNwcAttribute__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        public unsafe LcNwcAutodeskMaterial* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Holds a transform through the same attribute reference scheme.
    /// </summary>
    public class NwcTransformHandle : IDisposable
    {
        private unsafe LcNwcTransform* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcTransformHandle(LcNwcTransform* obj)
        {
            LcNwcTransform* holder = (LcNwcTransform*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    LcNwcAttribute__Handle* attributeHandle = *(LcNwcAttribute__Handle**) obj;
                    *(LcNwcAttribute__Handle**) holder = Module1.LiNwcAttributeCreateRef(attributeHandle);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcTransform* holder = this.m_data;
            if (holder != null)
            {
                // After this, the pointer last returned by Instance is freed.
                Module1.LiNwcAttributeDestroy(*(LcNwcAttribute__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        public unsafe LcNwcTransform* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Holds a URL attribute, with the same reference and release steps as the other attribute
    /// handles.
    /// </summary>
    public class NwcUrlAttributeHandle : IDisposable
    {
        private unsafe LcNwcURLAttribute* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcUrlAttributeHandle(LcNwcURLAttribute* obj)
        {
            LcNwcURLAttribute* holder = (LcNwcURLAttribute*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    LcNwcAttribute__Handle* attributeHandle = *(LcNwcAttribute__Handle**) obj;
                    *(LcNwcAttribute__Handle**) holder = Module1.LiNwcAttributeCreateRef(attributeHandle);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcURLAttribute* holder = this.m_data;
            if (holder != null)
            {
                Module1.LiNwcAttributeDestroy(*(LcNwcAttribute__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            // Nonzero means the attribute reference call produced a handle.
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        public unsafe LcNwcURLAttribute* Instance()
        {
            return this.m_data;
        }
    }

    /// <summary>
    /// Unlike the other handles, this one takes a copy of the GUID instead of a shared reference.
    /// </summary>
    public class NwcGuidHandle : IDisposable
    {
        private unsafe LcNwcGuid* m_data;

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        // Constructor.
        public unsafe NwcGuidHandle(LcNwcGuid* obj)
        {
            LcNwcGuid* holder = (LcNwcGuid*) Module1.@new(8UL);
            bool flag = false;
            try
            {
                if (holder != null)
                {
                    // LiNwcGuidCreateCopy gives this wrapper its own GUID object, which is
                    // released with LiNwcGuidDestroy.
                    LcNwcGuid__Handle* guidHandle = *(LcNwcGuid__Handle**) obj;
                    *(LcNwcGuid__Handle**) holder = Module1.LiNwcGuidCreateCopy(guidHandle);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module1.delete((void*) holder, 8UL);
            }
            this.m_data = holder;
            GC.KeepAlive(this);
        }
        private unsafe void ReleaseHandle()
        {
            LcNwcGuid* holder = this.m_data;
            if (holder != null)
            {
                // Destroys only this wrapper's copy; the source GUID is untouched.
                Module1.LiNwcGuidDestroy(*(LcNwcGuid__Handle**) holder);
                Module1.delete((void*) holder, 8UL);
                this.m_data = null;
            }
            GC.KeepAlive(this);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValid()
        {
            bool valid = *(long*) this.m_data != 0L;
            GC.KeepAlive(this);
            return valid;
        }
        public unsafe LcNwcGuid* Instance()
        {
            return this.m_data;
        }
    }
}
