// Stand-in for the viewer's native object types (Lc*), as opaque or laid-out structs.
using System.Runtime.InteropServices;

internal struct LcFcHeadsUpDisplayEditField { }
internal struct LcFcHeadsUpDisplayField { }
internal struct LcFcOsnap { }
// A snap hit: the distance from the pick point orders hits, nearest first.
internal struct LcFcOsnapHit { public double Distance; }
internal struct LcFcGiNode { public int RefCount; }
internal struct LcOaViewer { }
internal struct LcOpKernelViewer { }
internal struct LcOpElementClass { }
internal struct ILcFcOsnapManager { }
[StructLayout(LayoutKind.Sequential)]
internal struct LcFcOsnapManager { public ILcFcOsnapManager Interface; }
internal struct LcFcFlagHelper { public int Bits; }
[StructLayout(LayoutKind.Sequential)]
internal struct LcFcOsnapSettings { [MarshalAs(UnmanagedType.U1)] public bool Enabled; }
internal unsafe struct LcFcOsnapMarker { public int* Data; }
internal unsafe struct LcFcOsnapHitMesh { public void* Vertices; }
internal struct LcFcOsnapHitMeshNode { public LcFcGiNode Node; }
internal struct LcLPos3f { public float X, Y, Z; }
internal struct LcLVec3f { public float X, Y, Z; }

internal static class LcUMemory
{
	internal enum Alignment { Default }
}

internal static class LcOpInputEnum
{
	internal enum Cursor { Default }
}

internal struct LcOpState
{
	internal enum Access { Read, Write }
}
