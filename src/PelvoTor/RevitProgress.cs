/*
 * Abstract progress-reporting interface whose Create factory wraps the native progress handle in a
 * RevitLoadProgress; boolean arguments and results cross to native code as one-byte values.
 */
using System.Runtime.InteropServices;

namespace PelvoTor
{
    abstract class RevitProgress
    {
        unsafe public static RevitProgress Create(LcNwcProgress__Handle* progress)
        {
            return new RevitLoadProgress(progress);
        }

        public abstract void SetProgressLabel(string str);
        public abstract void SetProgress(double val);
        public abstract void SetKeepGoing([MarshalAs(UnmanagedType.U1)] bool going);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool GetKeepGoing();
        unsafe public abstract void BeginSubOp(float percent, char* msg);
        public abstract void EndSubOp();
    }
}
