// Stand-in for the viewer's native runtime functions reached as members of Module1:
// the C++ heap (operator new/delete, LcUMemory), the CRT exit list, and small string and
// algorithm helpers. Each function is written once; other names forward to it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static readonly List<IntPtr> s_exitList = new List<IntPtr>();

	internal static unsafe void* @new(ulong size)
	{
		return (void*)Marshal.AllocHGlobal((IntPtr)(long)(size == 0ul ? 1ul : size));
	}

	internal static unsafe void delete(void* p)
	{
		if (p != null)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}

	internal static unsafe void* MemoryAllocate(ulong size, LcUMemory.Alignment alignment)
	{
		return @new(size);
	}

	internal static unsafe void MemoryFree(void* p, ulong size, LcUMemory.Alignment alignment)
	{
		delete(p);
	}

	// The CRT's managed atexit: the functions run in reverse order of registration at process exit.
	internal static unsafe int _atexit_m(delegate*<void> fn)
	{
		lock (s_exitList)
		{
			if (s_exitList.Count == 0)
			{
				AppDomain.CurrentDomain.ProcessExit += (s, e) => RunExitList();
			}
			s_exitList.Add((IntPtr)fn);
		}
		return 0;
	}

	internal static unsafe void RunExitList()
	{
		IntPtr[] fns;
		lock (s_exitList)
		{
			fns = s_exitList.ToArray();
			s_exitList.Clear();
		}
		for (int i = fns.Length - 1; i >= 0; i--)
		{
			((delegate*<void>)fns[i])();
		}
	}

	internal static unsafe void ReleaseGiNode(LcFcGiNode* node)
	{
		node->RefCount--;
	}

	// Less-than: nonzero when h1 is nearer than h2.
	internal static unsafe int CompareOsnapHits(LcFcOsnapHit* h1, LcFcOsnapHit* h2)
	{
		return h1->Distance < h2->Distance ? 1 : 0;
	}

	// CStringW::Compare: an ordinal comparison of the two zero-terminated strings.
	internal static unsafe int CompareStrings(ATL.WideStringRef* str, char* psz)
	{
		return Math.Sign(string.CompareOrdinal(new string(str->Data), new string(psz)));
	}

	internal static unsafe void __std_reverse_trivially_swappable_8(void* first, void* last)
	{
		for (ulong* lo = (ulong*)first, hi = (ulong*)last - 1; lo < hi; lo++, hi--)
		{
			ulong t = *lo;
			*lo = *hi;
			*hi = t;
		}
	}
}
