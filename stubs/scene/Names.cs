// Stand-in for the other names the code reaches the viewer's native scene library and C++ runtime
// by (LcNwc, NativeMethods, NativeModule, NwcNative): each forwards to the one body in Module1.
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	internal static void delete(void* p, ulong size) { delete(p); }
}

internal static unsafe partial class LcNwc
{
	internal static void* @new(ulong size) { return Module1.@new(size); }
	internal static void delete(void* p, ulong size) { Module1.delete(p); }
	internal static LcNwcAttribute__Handle* LiNwcAttributeCreateRef(LcNwcAttribute__Handle* a) { return Module1.LiNwcAttributeCreateRef(a); }
	internal static void LiNwcAttributeDestroy(long a) { Module1.LiNwcAttributeDestroy(a); }
	internal static char* LiNwcDataGetWideString(long d) { return Module1.LiNwcDataGetWideString(d); }
	internal static LcNwcNode__Handle* LiNwcGroupCreate() { return Module1.LiNwcGroupCreate(); }
	internal static LcNwcGuid__Handle* LiNwcGuidCreateCopy(LcNwcGuid__Handle* g) { return Module1.LiNwcGuidCreateCopy(g); }
	internal static void LiNwcGuidDestroy(long g) { Module1.LiNwcGuidDestroy(g); }
	internal static LcNwcNode__Handle* LiNwcNodeCreateRef(LcNwcNode__Handle* n) { return Module1.LiNwcNodeCreateRef(n); }
	internal static void LiNwcNodeDestroy(long n) { Module1.LiNwcNodeDestroy(n); }
	internal static void LiNwcSelectionSetAddNode(LcNwcSavedSet__Handle* s, long n) { Module1.LiNwcSelectionSetAddNode(s, n); }
}

internal static unsafe partial class NativeMethods
{
	internal static void* @new(ulong size) { return Module1.@new(size); }
	internal static void delete(void* p, ulong size) { Module1.delete(p); }
	internal static LcNwcNode__Handle* LiNwcNodeCreateRef(LcNwcNode__Handle* n) { return Module1.LiNwcNodeCreateRef(n); }
	internal static void LiNwcNodeDestroy(LcNwcNode__Handle* n) { Module1.LiNwcNodeDestroy(n); }
	internal static char* LiNwcDataGetWideString(LcNwcData__Handle* d) { return Module1.LiNwcDataGetWideString(d); }
	internal static double LiNwcDataGetLinearFloat(LcNwcData__Handle* d) { return Module1.LiNwcDataGetLinearFloat(d); }
	internal static int LiNwcGroupGetNumChildren(LcNwcGroup__Handle* g) { return Module1.LiNwcGroupGetNumChildren(g); }
	internal static void LiNwcGroupAddNode(LcNwcGroup__Handle* g, LcNwcNode__Handle* n) { Module1.LiNwcGroupAddNode(g, n); }
	internal static void LiNwcGroupSetLayer(LcNwcGroup__Handle* g, [MarshalAs(UnmanagedType.U1)] bool layer) { Module1.LiNwcGroupSetLayer(g, layer); }
	internal static void LiNwcSceneAddNode(LcNwcScene__Handle* s, LcNwcNode__Handle* n) { Module1.LiNwcSceneAddNode(s, n); }
	internal static void LcNwcClearBuildProperties(std.ListHandle* list) { Module1.LiNwcListClear(list); }
}

internal static unsafe partial class NativeModule
{
	internal static void* @new(ulong size) { return Module1.@new(size); }
	internal static void delete(void* p, ulong size) { Module1.delete(p); }
	internal static std.ListHandle* CopyList(std.ListHandle* dst, std.ListHandle* src) { return Module1.LiNwcListCopy(dst, src); }
	internal static void DestroyList(std.ListHandle* list) { Module1.LiNwcListDestroy(list); }
}

internal static unsafe partial class NwcNative
{
	internal static void* @new(ulong size) { return Module1.@new(size); }
	internal static void delete(void* p, ulong size) { Module1.delete(p); }
	internal static void LiNwcDataSetFloat(LcNwcData__Handle* d, double v) { Module1.LiNwcDataSetFloat(d, v); }
	internal static void LiNwcDataSetBoolean(LcNwcData__Handle* d, [MarshalAs(UnmanagedType.U1)] bool v) { Module1.LiNwcDataSetBoolean(d, v); }
	internal static void LiNwcDataSetInt32(LcNwcData__Handle* d, int v) { Module1.LiNwcDataSetInt32(d, v); }
	internal static void LiNwcAttributeDestroy(LcNwcAttribute__Handle* a) { Module1.LiNwcAttributeDestroy(a); }
	internal static LcNwcAttribute__Handle* LiNwcAttributeCreateRef(LcNwcAttribute__Handle* a) { return Module1.LiNwcAttributeCreateRef(a); }
	internal static LcNwcAttribute__Handle* LiNwcPropertyAttributeCreate() { return (LcNwcAttribute__Handle*)Module1.LiNwcPropertyAttributeCreate(); }
	internal static void LiNwcSceneAddAutodeskEnvironment(LcNwcScene__Handle* s, LcNwcAutodeskAsset__Handle* a) { Module1.LiNwcSceneAddAutodeskEnvironment(s, a); }
	internal static std.NativePropertyList* CopyPropertyList(std.NativePropertyList* dst, std.NativePropertyList* src) { return (std.NativePropertyList*)Module1.LiNwcListCopy((std.ListHandle*)dst, (std.ListHandle*)src); }
	internal static void DestroyPropertyList(std.NativePropertyList* list) { Module1.LiNwcListDestroy((std.ListHandle*)list); }
}
