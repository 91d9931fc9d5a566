// Stand-in for the viewer's native scene library types: the opaque handle types (LcNwc*__Handle),
// the 8-byte cells that hold one handle (LcNwcGroup, LcNwcMaterial, ...), the enums, the reader
// parameters (LcIFCRCEParameters) as a plain settings struct, and the std containers the code
// keep native lists in. Behaviour lives in Scene.cs.
using System.Runtime.InteropServices;

// Opaque handles: a pointer to one of these is a key into the scene store, never dereferenced.
public partial struct LcNwcScene__Handle { }
public partial struct LcNwcNode__Handle { }
public partial struct LcNwcGroup__Handle { }
public partial struct LcNwcAttribute__Handle { }
public partial struct LcNwcData__Handle { }
public partial struct LcNwcGuid__Handle { }
public partial struct LcNwcView__Handle { }
public partial struct LcNwcSavedSet__Handle { }
public partial struct LcNwcGeomStream__Handle { }
public partial struct LcNwcProgress__Handle { }
public partial struct LcNwcAutodeskAsset__Handle { }
public partial struct LcOglProteinAsset { }

// 8-byte cells, each holding one handle.
public unsafe partial struct LcNwcScene { public LcNwcScene__Handle* data_object; }
public unsafe partial struct NativeScene { public LcNwcScene__Handle* data_object; }
public unsafe partial struct LcNwcNode { public LcNwcNode__Handle* data_object; }
public unsafe partial struct LcNwcGroup { public LcNwcNode__Handle* data_object; }
public unsafe partial struct LcNwcMaterial { public LcNwcAttribute__Handle* data_object; }
public unsafe partial struct LcNwcAutodeskMaterial { public LcNwcAttribute__Handle* data_object; }
public unsafe partial struct LcNwcPropertyAttribute { public LcNwcAttribute__Handle* data_object; }
public unsafe partial struct LcNwcTransform { public LcNwcAttribute__Handle* data_object; }
public unsafe partial struct LcNwcURLAttribute { public LcNwcAttribute__Handle* data_object; }
public unsafe partial struct LcNwcGuid { public LcNwcGuid__Handle* data_object; }
public unsafe partial struct LcNwcData { public LcNwcData__Handle* data_object; }
public unsafe partial struct NativeNwcData { public LcNwcData__Handle* data_object; }
public unsafe partial struct LcNwcGeometryStream { public LcNwcGeomStream__Handle* data_object; }

public enum LtNwcDataType__tag
{
	LcNwcDataType_kNone__3,
	LcNwcDataType_kBoolean__3,
	LcNwcDataType_kInt32__3,
	LcNwcDataType_kDouble__3,
	LcNwcDataType_kLinearDouble__3,
	LcNwcDataType_kString__3,
	LcNwcDataType_kEnum__3,
}

public enum LtNwcLinearUnits__tag
{
	LcNwcLengthUnitType_Feet,
	LcNwcLengthUnitType_Inches,
	LcNwcLengthUnitType_Millimeters,
	LcNwcLengthUnitType_Centimeters,
	LcNwcLengthUnitType_Meters,
}

// The reader's settings as the viewer hands them over: include bounding-box faces, include axis
// lines, and the export scale that sets the level of detail.
[StructLayout(LayoutKind.Sequential)]
public partial struct LcIFCRCEParameters
{
	[MarshalAs(UnmanagedType.U1)] public bool BoundingBox;
	[MarshalAs(UnmanagedType.U1)] public bool Axes;
	public double ExportScale;
}

namespace std
{
	// A native list of attribute handles: 24 bytes, the first 8 hold the store key of the list.
	[StructLayout(LayoutKind.Sequential)]
	public unsafe partial struct ListHandle { public long key; public long pad1, pad2; }
	[StructLayout(LayoutKind.Sequential)]
	public unsafe partial struct NativePropertyList { public long key; public long pad1, pad2; }
	public partial struct NativeUrlTable { public long key; }
	public partial struct NativeUrlMap { public long key; }
	public partial struct MapHandle { public long key; }
	public partial struct NativeViewList { public long key; }
	public partial struct NativeViewFolderList { public long key; }
	public partial struct NativeViewFolders { public long key; }
}
