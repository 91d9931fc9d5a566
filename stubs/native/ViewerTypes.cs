// Stand-in for the viewer application's native types as the bridge sees them: window,
// frame, document and MFC objects, COM/ATL objects and the C++ runtime's container types. Most
// are opaque; where the bridge reads or writes through a pointer, the layout it assumes is given.
using System.Runtime.InteropServices;

// Window, frame and application.
public unsafe struct HWND__ { }
public unsafe struct AdApplicationFrame { }
public unsafe struct CWnd { }
public unsafe struct LcOmResizableControlBar { public int Id; public int Destroyed; public HWND__* Window; }
public unsafe struct Frame { }
public unsafe struct App { }
public unsafe struct IFrameworkImpl { }
public struct LcOmFrame
{
	public enum Pane { msgpane, infopane, modepane, scenestatspane, glstatspane, memstatspane, modelsourcepane, rightbutton1pane }
}
// The docking control bars of the main frame, by their native id.
public enum ToolbarEnum { SelectionTree = 59500, Properties, FindItems, SavedViewpoints, Measure }

// Document, view and model.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Doc { public int Constructed; }
public unsafe struct DocState { }
public unsafe struct LcOmViewer { }
public unsafe struct LcOmDoc { }
public unsafe struct LcOmView { }
public unsafe struct LcOaPartition { }
public unsafe struct LcOpKernel { }
public unsafe struct LcOpKernelEx { }
public unsafe struct LcOaFragment { }
public unsafe struct LcOaFragPath { }
public unsafe struct LcOglAppearance { }
public unsafe struct LcOglMaterial { }
public unsafe struct LcOmStateSelectionTreeCtrl { }
[StructLayout(LayoutKind.Sequential)]
public unsafe struct MoveObject { [MarshalAs(UnmanagedType.U1)] public bool Moving; }
public enum WhichName { Display, Internal }

// View and Units stay out of the global namespace, where they would hide the CAD API's View and
// Units that the readers import; the bridge's files see them through its own namespace.
namespace Autodesk.Pelvotor.OdViewDll
{
	public unsafe struct View { }

	// Linear units of a model partition: a name and the length of one unit in metres.
	public struct Units
	{
		public string Name;
		public double Metres;
	}
}

// MFC.
public unsafe struct CObject { }
public unsafe struct CArchive { }
public unsafe struct CDocument { }
public unsafe struct CDataExchange { }
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CDialog { public uint TemplateId; public HWND__* Window; }
public unsafe struct CPropertySheet { }
public unsafe struct CPropertyPage { public int Id; }
public unsafe struct COleDispatchDriver { public void* Dispatch; public int AutoRelease; }
public unsafe struct DispatchDriver { public void* Dispatch; public int AutoRelease; }
[StructLayout(LayoutKind.Sequential)]
public unsafe struct CRuntimeClass { public sbyte* ClassName; public int ObjectSize; public void* CreateObject; }
public unsafe struct AFX_MSGMAP { public void* BaseMap; public void* Entries; }
public unsafe struct CDumpContext { }

// COM, Win32 and framework.
[StructLayout(LayoutKind.Sequential)]
public unsafe struct tagVARIANT { public ushort vt; public ushort r1, r2, r3; public long Value; public long Extra; }
public unsafe struct _RTL_CRITICAL_SECTION { public void* Lock; public long r1, r2, r3, r4; }
public unsafe struct LcUAnonWeakReference { public void* Target; }
public unsafe struct LcUBaseWeakReference { public void* Target; }
// A vector of pointers {first, last, end}.
public unsafe struct LcUVoidPtrVector { public void** First, Last, End; }
public unsafe struct LcUPageOutProgress { }
public unsafe struct WebServicesLoader { }
public unsafe struct WebServicesObserver { }
public static class LcWebServicesManagerObserver
{
	public enum ChangeType { SignedIn, SignedOut, SigningOut, ServerTypeChanged }
}
public static class LcUPage
{
	public enum Context { Default }
	public enum Action { Collect }
	public enum Priority { Low, High }
	public enum PageOutStatus { Idle, Active, Done }
}
public static class IFramework
{
	public enum eOptionsMode { eNORMAL, eADVANCED, eADVANCED_IF_SHIFT }
	public enum IDialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }
	public enum IDialogButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel }
	public enum IMessageBoxIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
}

// Page holders and allocators of the bridge's own translation unit.
public unsafe struct adb { }
public unsafe struct PageHolder { public CPropertyPage* Page; }
public unsafe struct PageVector { public void** First, Last, End; }
public unsafe struct adu { }
public unsafe struct BucketAllocator { }
public unsafe struct ListNodeAllocator { }

namespace u
{
	public unsafe struct GCPageOut { }
	public unsafe struct GCPageOutObserver { public int Id; }
}

namespace Gdiplus
{
	public unsafe struct GraphicsPath { public GpPath* Native; }
	public unsafe struct GpPath { }
}

// One placement-new tag per translation unit; each stays its own type.
namespace PlacementScopeE { public unsafe struct __clr_placement_new_t { } }
namespace PlacementScopeF { public unsafe struct __clr_placement_new_t { } }
namespace PlacementScopeG { public unsafe struct __clr_placement_new_t { } }
namespace PlacementScopeH { public unsafe struct __clr_placement_new_t { } }
namespace cli { internal static class Empty { } }
namespace Pelvotor.Glue.Rest.Interop { internal static class Empty { } }

namespace std
{
	public unsafe struct CharAllocator { }
	// A 32-byte vector element.
	public unsafe struct gy { public long A, B, C, D; }
	// A vector of 32-byte elements {first, last, end}.
	public unsafe struct aaz { public gy* First, Last, End; }
	// A hash bucket: an iterator to a list node.
	public unsafe struct BucketIterator { public void* Ptr; }
	public unsafe struct ne { public unsafe struct _Bxty { public void* Ptr; public long r1, r2; } }
	public unsafe struct nd { public unsafe struct _Bxty { public void* Ptr; public long r1, r2; } }
	// A 32-byte list node; its first word links to the next node.
	public unsafe struct ListNode { public long A, B, C, D; }
	// The list an iterator is made for.
	public unsafe struct ListVal { }
	public unsafe struct gx { public void* A, B, C; }
	public unsafe struct nh { }
	public unsafe struct exception_ptr { public void* Data, Rep; }
	// A hash: its elements in a node list of the same shape as List.
	public unsafe struct Hash { public void* Ptr; public long Size; }
	public unsafe struct ListIterator { public void* Ptr; }
	public unsafe struct ListConstIterator { public void* Ptr; }
	public unsafe struct na { public void* Ptr; }
	public unsafe struct gw { public void* Ptr; }
	public unsafe struct adt { public float Factor; }
	public unsafe struct _Fake_proxy_ptr_impl { }
	public unsafe struct _Fake_allocator { }
	public unsafe struct mz { }
	public unsafe struct aej { public float Factor; }
	public unsafe struct ListNodeIterator { public void* Ptr; }
	public unsafe struct ads { }
	public unsafe struct _Zero_then_variadic_args_t { }
	public unsafe struct aek { }
	public unsafe struct aeg { }
	public unsafe struct BucketVector { }
	public unsafe struct adz { }
	public unsafe struct ado { public uint Value; }
	// A node list {head, size}: the head's first word links to the first node, and the last node
	// links back to the head.
	public unsafe struct List { public void* Ptr; public long Size; }
	public unsafe struct ade { public float Factor; }
	public unsafe struct _Iterator_base12 { public void* Proxy; }
	public unsafe struct _Iterator_base0 { }
	public unsafe struct _Container_base12 { public void* Proxy; }
}

namespace ATL
{
	public unsafe struct CComBSTR { public char* Str; }
	public unsafe struct CComVariant { public tagVARIANT Var; }
	public unsafe struct CHandle { public void* Handle; }
	public unsafe struct CComCriticalSection { public _RTL_CRITICAL_SECTION Section; }
	public unsafe struct CFileTimeSpan { public long Span; }
	public unsafe struct CNilStringData { public void* Mgr; public long r1, r2, r3; }
	public unsafe struct IAtlStringMgr { }
	public unsafe struct CAtlStringMgr { public void* Heap; }
	public unsafe struct CAtlReleaseManagedClassFactories { }
	public unsafe struct CString { public char* Data; }
	public unsafe struct CImage { public unsafe struct CInitGDIPlus { public ulong Token; public int Refs; } }
	public unsafe struct mn { public void* Ptr; public long r1; }
	// A list of file names {items, count}.
	public unsafe struct FileNameList { public char** Items; public long Count; }
	public unsafe struct adg { public void* Ptr; }
	public unsafe struct adi { public adj* Ptr; }
	public unsafe struct adj { }
	// The trace categories, one type each.
	public unsafe struct TraceCategory1 { }
	public unsafe struct TraceCategory2 { }
	public unsafe struct TraceCategory3 { }
	public unsafe struct TraceCategory4 { }
	public unsafe struct TraceCategory5 { }
	public unsafe struct TraceCategory6 { }
	public unsafe struct TraceCategory7 { }
	public unsafe struct TraceCategory8 { }
	public unsafe struct TraceCategory9 { }
	public unsafe struct TraceCategory10 { }
	public unsafe struct TraceCategory11 { }
	public unsafe struct TraceCategory12 { }
	public unsafe struct TraceCategory13 { }
	public unsafe struct TraceCategory14 { }
	public unsafe struct TraceCategory15 { }
	public unsafe struct TraceCategory16 { }
	public unsafe struct TraceCategory17 { }
	public unsafe struct TraceCategory18 { }
	public unsafe struct TraceCategory19 { }
	public unsafe struct TraceCategory20 { }
	public unsafe struct TraceCategory21 { }
	public unsafe struct TraceCategory22 { }
	public unsafe struct TraceCategory23 { }
	namespace ATLImplementationDetails
	{
		public unsafe struct CAtlStringMgrStaticInitializer { }
		public unsafe struct CImageStaticInitializer { }
	}
}
