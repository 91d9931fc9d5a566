using System;

namespace Autodesk.Pelvotor.OdViewDll
{
    public partial class MakeFrameModal : IDisposable
    {
        /// <summary>
        /// Standard dispose pattern; the finalizer is suppressed because Dispose(true) has already
        /// cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
