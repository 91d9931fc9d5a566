// Stand-in for the viewer's native C++ runtime types (MSVC std:: containers, allocators,
// iterators and ATL strings) as the code sees them: layouts only, no behaviour.
using System.Runtime.InteropServices;

namespace std
{
	// A vector block {first, last, end}; the allocator sits at offset 0.
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct EditFieldVector { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct OsnapVector { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct OsnapHitVector { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct UlongVector { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct EditFieldCompressedPair { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct UlongCompressedPair { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct OsnapHitCompressedPair { public void* First, Last, End; }
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct OsnapCompressedPair { public void* First, Last, End; }

	// Raw-pointer iterators: one 8-byte pointer.
	internal unsafe struct HeadsUpFieldIterator { public void* Ptr; }
	internal unsafe struct EditFieldIterator { public void* Ptr; }
	internal unsafe struct OsnapIterator { public void* Ptr; }
	internal unsafe struct OsnapHitIterator { public void* Ptr; }
	internal unsafe struct OsnapHitConstIterator { public void* Ptr; }
	internal unsafe struct OsnapConstIterator { public void* Ptr; }

	internal struct EditFieldAllocator { }
	internal struct ForwardedValueA { }
	internal struct ForwardedValueB { }
	internal struct ForwardedValueC { }
	internal struct ForwardedValueD { }
	internal struct IntegralTag { }
	internal struct EditFieldContainerProxy { }
	internal struct UlongContainerProxy { }
	internal struct OsnapHitContainerProxy { }
	internal struct OsnapContainerProxy { }
	internal struct OsnapIteratorProxy { }
	internal struct _Container_base0 { }
}

namespace ATL
{
	// A CStringW: one pointer to its zero-terminated UTF-16 buffer.
	internal unsafe struct WideStringRef { public char* Data; }
}

internal struct UlongAllocator { }
internal struct OsnapHitAllocator { }
internal struct OsnapAllocator { }

// One placement-new tag per translation unit; each stays its own type.
internal static class PlacementScopeA { internal struct __clr_placement_new_t { } }
internal static class PlacementScopeB { internal struct __clr_placement_new_t { } }
internal static class PlacementScopeC { internal struct __clr_placement_new_t { } }
internal static class PlacementScopeD { internal struct __clr_placement_new_t { } }
