/*
 * Wraps one native geometry pointer handed in at construction, passes it to native stream and
 * close calls, and frees it on disposal. ReleaseResources destroys the geometry, frees its 16-byte
 * block and nulls the field, so a second Dispose finds null and does nothing further.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZalneRex
{
    internal class GeometryHolder : IDisposable
    {
        private unsafe NwGeom* m_geom;

        public unsafe GeometryHolder(NwGeom* geom)
        {
            m_geom = geom;
        }

        private unsafe void ReleaseResources()
        {
            NwGeom* geom = m_geom;
            if (geom != null)
            {
                // The destroy call runs before the block is freed, so NwGeomDestroy still reads
                // live memory.
                Module1.NwGeomDestroy(geom);
                Module1.delete((void*) geom, 0x10UL);
                m_geom = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Stream and Close use m_geom as is, so they belong before Dispose, which sets it to null.
        /// </summary>
        public unsafe LcNwcGeometryStream* Stream()
        {
            LcNwcGeometryStream* stream = Module1.NwGeomGetStream(m_geom);
            GC.KeepAlive(this);
            return stream;
        }

        public unsafe void Close()
        {
            Module1.NwGeomClose(m_geom);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Both branches do the same work, so the native geometry is released whichever way this is
        /// reached.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
