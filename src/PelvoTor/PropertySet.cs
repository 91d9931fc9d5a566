/*
 * Owns a native copy of a property list. The constructor allocates a 24-byte block and copies the
 * source list into it with CopyList. Release destroys the list, frees the block and nulls the
 * pointer, so a second Dispose does nothing. GetProperties hands out the pointer without giving up
 * ownership, and that pointer is no longer valid after Dispose.
 */
using System;

using Autodesk;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace PelvoTor
{
    class PropertySet : IDisposable
    {
        public unsafe PropertySet(std.ListHandle* source)
        {
            std.ListHandle* manage;
            std.ListHandle* heap = (std.ListHandle*)NativeModule.@new(24ul);
            bool constructed = false;
            try
            {
                // If the allocation returned null, no copy is made and props stays null.
                if (heap != null)
                    manage = NativeModule.CopyList(heap, source);
                else
                    manage = null;

                constructed = true;
            }
            finally
            {
                // Reached only when CopyList throws; the block is then freed and the exception
                // continues to the caller.
                if (!constructed)
                {
                    NativeModule.delete(heap, 24ul);
                }
            }

            this.props = manage;
            // Keeps the object reachable until the native pointer has been stored.
            GC.KeepAlive(this);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Destroy()
        {
            Release();
        }

        private unsafe void Release()
        {
            if (this.props != null)
            {
                NativeModule.DestroyList(this.props);
                NativeModule.delete(this.props, 24ul);
                this.props = null;
            }

            GC.KeepAlive(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
                return;
            }

            Release();
        }

        public unsafe std.ListHandle* GetProperties()
        {
            return this.props;
        }

        private unsafe std.ListHandle* props;
    }
}
