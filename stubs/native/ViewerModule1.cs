// Stand-in for the viewer application's native functions that the bridge reaches as
// members of Module1: Win32 window calls (mapped onto the Windows Forms control of the handle),
// COM strings and variants, critical sections, CRT and C++ runtime helpers, ATL/MFC statics and the
// application's own natives (document, frame, app frame, containers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
	[ThreadStatic] private static uint s_lastError;
	private static readonly Dictionary<long, long> s_windowLongs = new Dictionary<long, long>();

	// ---- Win32 windows, over the control of each handle.

	internal static unsafe int GetObjectW(void* h, int c, void* pv)
	{
		// There are no GDI objects here, so every handle is unknown.
		s_lastError = 6;
		// Unlike Win32, which fills pv for a valid GDI object, this stub never writes pv and
		// returns 0 for every handle.
		return 0;
	}

	internal static unsafe long SendMessageW(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
	{
		// The main window's procedure is the app frame's dispatcher.
		if (hWnd != null && hWnd == Native.s_mainHwnd)
		{
			return DispatchAppFrameMessage(NativeMethods.GetAppFrame(), hWnd, Msg, wParam, lParam);
		}
		return DefWindowProcW(hWnd, Msg, wParam, lParam);
	}

	// GW_HWNDNEXT 2, GW_HWNDPREV 3, GW_OWNER 4, GW_CHILD 5.
	internal static unsafe HWND__* GetWindow(HWND__* hWnd, uint uCmd)
	{
		Control c = Native.FromHwnd(hWnd);
		Control found = null;
		if (c != null)
		{
			Control.ControlCollection siblings = c.Parent?.Controls;
			int at = siblings == null ? -1 : siblings.IndexOf(c);
			// Other commands such as GW_HWNDFIRST give null here, and GW_OWNER is found only for
			// forms; Win32 answers these for any window.
			if (uCmd == 2 && at >= 0 && at + 1 < siblings.Count) found = siblings[at + 1];
			else if (uCmd == 3 && at > 0) found = siblings[at - 1];
			else if (uCmd == 4) found = (c as Form)?.Owner;
			else if (uCmd == 5 && c.Controls.Count > 0) found = c.Controls[0];
		}
		return found == null ? null : (HWND__*)found.Handle;
	}

	// WM_SETTEXT sets the text, WM_GETTEXTLENGTH reads its length, WM_CLOSE closes a form.
	internal static unsafe long DefWindowProcW(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
	{
		Control c = Native.FromHwnd(hWnd);
		if (c == null)
		{
			return 0L;
		}
		switch (Msg)
		{
		case 0x000C:
			c.Text = new string((char*)lParam);
			return 1L;
		case 0x000E:
			return c.Text.Length;
		// Win32's default WM_CLOSE destroys any window, but here only a form closes; unlisted
		// messages return 0 with no default handling.
		case 0x0010:
			(c as Form)?.Close();
			return 0L;
		default:
			return 0L;
		}
	}

	internal static unsafe int IsWindowVisible(HWND__* hWnd)
	{
		Control c = Native.FromHwnd(hWnd);
		return c != null && c.Visible ? 1 : 0;
	}

	// SW_HIDE 0 hides; any other command shows, SW_RESTORE 9 also restores a minimised form.
	internal static unsafe int ShowWindow(HWND__* hWnd, int nCmdShow)
	{
		Control c = Native.FromHwnd(hWnd);
		if (c == null)
		{
			return 0;
		}
		int wasVisible = c.Visible ? 1 : 0;
		c.Visible = nCmdShow != 0;
		Form form = c as Form;
		if (nCmdShow == 9 && form != null && form.WindowState == FormWindowState.Minimized)
		{
			form.WindowState = FormWindowState.Normal;
		}
		return wasVisible;
	}

	internal static unsafe int GetWindowLongW(HWND__* hWnd, int nIndex)
	{
		long value;
		// Win32 reads styles and window memory, but this stub returns only what SetWindowLongPtrW
		// stored for the same handle and index, or 0, cut to 32 bits.
		s_windowLongs.TryGetValue(((long)hWnd << 8) ^ nIndex, out value);
		return (int)value;
	}

	internal static unsafe long SetWindowLongPtrW(HWND__* hWnd, int nIndex, long dwNewLong)
	{
		long old;
		long key = ((long)hWnd << 8) ^ nIndex;
		s_windowLongs.TryGetValue(key, out old);
		s_windowLongs[key] = dwNewLong;
		return old;
	}

	internal static unsafe int SetForegroundWindow(HWND__* hWnd)
	{
		Form form = Native.FromHwnd(hWnd) as Form;
		if (form == null)
		{
			return 0;
		}
		form.Activate();
		return 1;
	}

	internal static unsafe int InvalidateRect(HWND__* hWnd, void* lpRect, int bErase)
	{
		Control c = Native.FromHwnd(hWnd);
		if (c == null)
		{
			return 0;
		}
		// lpRect and bErase are ignored, so the whole control is invalidated; Win32 takes a null
		// hWnd as all windows, but here it returns 0.
		c.Invalidate();
		return 1;
	}

	// ---- Errors and exceptions.

	internal static uint GetLastError() => s_lastError;

	internal static void RaiseException(uint dwExceptionCode, uint dwExceptionFlags, uint nNumberOfArguments, long lpArguments)
	{
		// Win32 raises a structured exception that carries the arguments; this stub drops them and
		// throws a managed exception.
		throw new ExternalException(string.Format("Exception 0x{0:X8} raised (flags 0x{1:X}).", dwExceptionCode, dwExceptionFlags), (int)dwExceptionCode);
	}

	internal static void AfxThrowMemoryException()
	{
		throw new OutOfMemoryException();
	}

	internal static void AfxThrowOleException(int sc)
	{
		throw new COMException(string.Format("OLE exception 0x{0:X8}.", sc), sc);
	}

	internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p)
	{
		dtor(p);
	}

	internal static unsafe void __ExceptionPtrDestroy(std.exception_ptr* p)
	{
		p->Data = null;
		p->Rep = null;
	}

	internal static unsafe void __ExceptionPtrCopy(std.exception_ptr* dst, std.exception_ptr* src)
	{
		*dst = *src;
	}

	// ---- Critical sections: a managed lock object held by a GCHandle.

	internal static unsafe int InitializeCriticalSectionEx(_RTL_CRITICAL_SECTION* cs, uint spinCount, uint flags)
	{
		if (cs == null)
		{
			s_lastError = 87;
			return 0;
		}
		cs->Lock = GCHandle.ToIntPtr(GCHandle.Alloc(new object())).ToPointer();
		return 1;
	}

	internal static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* cs)
	{
		if (cs->Lock != null)
		{
			GCHandle.FromIntPtr((IntPtr)cs->Lock).Free();
			cs->Lock = null;
		}
	}

	// ---- COM strings (length-prefixed, zero-terminated) and variants.

	internal static unsafe char* SysAllocStringByteLen(long psz, uint len)
	{
		// The COM allocator returns null when memory runs out, but AllocHGlobal throws; a null psz
		// gives zeroed bytes, and SysFreeString here frees only strings made by this stub.
		byte* block = (byte*)Marshal.AllocHGlobal((IntPtr)(len + 6L));
		*(uint*)block = len;
		byte* data = block + 4;
		for (uint i = 0; i < len; i++)
		{
			data[i] = psz == 0L ? (byte)0 : ((byte*)psz)[i];
		}
		data[len] = 0;
		data[len + 1] = 0;
		return (char*)data;
	}

	internal static unsafe uint SysStringByteLen(ulong bstr)
	{
		return bstr == 0UL ? 0U : *(uint*)(bstr - 4UL);
	}

	internal static unsafe void SysFreeString(long bstr)
	{
		if (bstr != 0L)
		{
			Marshal.FreeHGlobal((IntPtr)(bstr - 4L));
		}
	}

	private const ushort VT_BSTR = 8;

	internal static unsafe int VariantClear(tagVARIANT* v)
	{
		if (v->vt == VT_BSTR)
		{
			// Real VariantClear also releases interfaces and arrays; here only a BSTR is freed
			// before the type becomes VT_EMPTY.
			SysFreeString(v->Value);
		}
		v->vt = 0;
		v->Value = 0L;
		return 0;
	}

	internal static unsafe int VariantCopy(tagVARIANT* dst, tagVARIANT* src)
	{
		if (dst == src)
		{
			return 0;
		}
		VariantClear(dst);
		*dst = *src;
		if (src->vt == VT_BSTR && src->Value != 0L)
		{
			// Only a BSTR is deep-copied; Win32 also AddRefs interfaces and copies arrays, which
			// stay bitwise copies here.
			dst->Value = (long)SysAllocStringByteLen(src->Value, SysStringByteLen((ulong)src->Value));
		}
		return 0;
	}

	// ---- CRT and C++ runtime.

	internal static unsafe void* memmove(void* dst, void* src, ulong count)
	{
		byte* d = (byte*)dst;
		byte* s = (byte*)src;
		if (d < s)
		{
			for (ulong i = 0; i < count; i++) d[i] = s[i];
		}
		else
		{
			for (ulong i = count; i > 0; i--) d[i - 1] = s[i - 1];
		}
		return dst;
	}

	// Floor of log2; 0 gives all bits set, as the runtime's (63 - leading zeros).
	internal static uint FloorLog2(ulong value)
	{
		uint bit = uint.MaxValue;
		while (value != 0UL)
		{
			value >>= 1;
			bit++;
		}
		return bit;
	}

	// Vector of 32-byte elements: push_back, growing by doubling, and tidy.
	internal static unsafe void EmplaceBack(std.aaz* v, std.gy* value)
	{
		if (v->Last == v->End)
		{
			long count = v->Last - v->First;
			// MSVC's vector grows by half again, but this one starts at 4 and doubles, so a full 4
			// becomes 8.
			long capacity = count == 0 ? 4 : count * 2;
			std.gy* block = (std.gy*)@new((ulong)(capacity * sizeof(std.gy)));
			for (long i = 0; i < count; i++) block[i] = v->First[i];
			delete(v->First);
			v->First = block;
			v->Last = block + count;
			v->End = block + capacity;
		}
		*v->Last++ = *value;
	}

	internal static unsafe void FreeVectorStorage(std.aaz* v)
	{
		delete(v->First);
		v->First = v->Last = v->End = null;
	}

	// A node list: the head's first word links to the next node, back round to the head.
	internal static unsafe void FreeListNodes(std.List* list)
	{
		std.ListNode* head = (std.ListNode*)list->Ptr;
		if (head != null)
		{
			std.ListNode* node = (std.ListNode*)head->A;
			while (node != null && node != head)
			{
				std.ListNode* next = (std.ListNode*)node->A;
				MemoryFree(node, 32UL, LcUMemory.Alignment.Default);
				node = next;
			}
			MemoryFree(head, 32UL, LcUMemory.Alignment.Default);
		}
		list->Ptr = null;
		list->Size = 0;
	}

	// A hash holds its elements in a node list of the same shape.
	internal static unsafe void FreeHashNodes(std.Hash* hash) => FreeListNodes((std.List*)hash);

	// Vector of pointers.
	internal static unsafe void ConstructVoidPtrVector(LcUVoidPtrVector* v)
	{
		v->First = v->Last = v->End = null;
	}

	internal static unsafe void** VoidPtrVectorBegin(LcUVoidPtrVector* v) => v->First;

	internal static unsafe void** VoidPtrVectorEnd(LcUVoidPtrVector* v) => v->Last;

	internal static unsafe void VoidPtrVectorPushBack(LcUVoidPtrVector* v, void* p)
	{
		if (v->Last == v->End)
		{
			long count = v->Last - v->First;
			long capacity = count == 0 ? 4 : count * 2;
			void** block = (void**)@new((ulong)(capacity * sizeof(void*)));
			for (long i = 0; i < count; i++) block[i] = v->First[i];
			delete(v->First);
			v->First = block;
			v->Last = block + count;
			v->End = block + capacity;
		}
		*v->Last++ = p;
	}

	// Deletes the pages in [first, last) and clears their slots.
	internal static unsafe void DeletePages(PageVector* holder, CPropertyPage** first, CPropertyPage** last)
	{
		for (CPropertyPage** p = first; p < last; p++)
		{
			delete(*p);
			*p = null;
		}
	}

	// ---- ATL/MFC statics and objects.

	internal static bool s_stringMgrReady, s_classFactoriesReleased;
	private static unsafe ATL.CImage.CInitGDIPlus* s_gdiPlus;

	internal static void InitAtlStringMgr() { s_stringMgrReady = true; }
	internal static void ReleaseManagedClassFactories() { s_classFactoriesReleased = true; }
	internal static void CleanupStaticsA() { s_stringMgrReady = false; }
	internal static void CleanupStaticsB() { s_stringMgrReady = false; }

	internal static unsafe void InitGdiPlus()
	{
		if (s_gdiPlus == null)
		{
			s_gdiPlus = (ATL.CImage.CInitGDIPlus*)Native.Block(sizeof(ATL.CImage.CInitGDIPlus));
		}
		s_gdiPlus->Refs++;
		// Unlike ATL's CInitGDIPlus, which calls GdiplusStartup, no GDI+ is started; the token is
		// a fixed 1.
		s_gdiPlus->Token = 1UL;
	}

	internal static unsafe void RegisterGdiPlusRelease()
	{
		_atexit_m(&ReleaseImageStatics);
	}

	private static unsafe void ReleaseImageStatics()
	{
		ReleaseGdiPlus(s_gdiPlus);
	}

	internal static unsafe void ReleaseGdiPlus(ATL.CImage.CInitGDIPlus* p)
	{
		if (p != null)
		{
			p->Token = 0UL;
			p->Refs = 0;
		}
	}

	internal static unsafe void ded(ATL.mn* p)
	{
		p->Ptr = null;
		p->r1 = 0;
	}

	internal static unsafe void ConstructOleDispatchDriver(COleDispatchDriver* d)
	{
		d->Dispatch = null;
		d->AutoRelease = 1;
	}

	internal static unsafe void ReleaseDispatch(COleDispatchDriver* d)
	{
		// MFC's ReleaseDispatch calls Release on the interface when AutoRelease is set; this stub
		// only clears the pointer.
		d->Dispatch = null;
	}

	internal static unsafe void AssignBaseWeakReference(LcUBaseWeakReference* dst, LcUBaseWeakReference* src)
	{
		dst->Target = src->Target;
	}

	// CDialog::Create: a modeless dialog form, hidden until shown; template 0 does not exist.
	internal static unsafe int CreateDialog(CDialog* dialog, ulong templateId, CWnd* parent)
	{
		if (templateId == 0UL)
		{
			return 0;
		}
		Form form = new Form { Text = "Dialog " + templateId, FormBorderStyle = FormBorderStyle.FixedDialog, ShowInTaskbar = false };
		form.Owner = Native.FromHwnd((HWND__*)parent) as Form;
		dialog->TemplateId = (uint)templateId;
		dialog->Window = (HWND__*)form.Handle;
		return 1;
	}

	// ---- The application's document, frame and window.

	internal static unsafe HWND__* GetAppMainWindow() => Native.s_mainHwnd;

	internal static unsafe void AddWebServicesObserver()
	{
		NativeMethods.LcWebServicesManagerGetInstance();
		if (ViewerModel.s_observer == null)
		{
			ViewerModel.s_observer = (WebServicesObserver*)Native.Block(8);
		}
		NativeMethods.LcWebServicesManagerAddObserver(ViewerModel.s_observer);
	}

	// The app frame's window procedure: nonzero asks for default processing, so it is the frame's
	// "handled" answer inverted.
	internal static unsafe long AppFrameWindowProc(AdApplicationFrame* frame, HWND__* hWnd, uint msg, ulong wParam, long lParam)
	{
		return NativeMethods.ProcessMainFrameMessage(frame, hWnd, msg, (void*)wParam, (void*)lParam) != 0L ? 0L : 1L;
	}

	internal static unsafe void EnableRibbon(AdApplicationFrame* frame, bool enable) { NativeMethods.s_ribbonEnabled = enable; }
	internal static unsafe void EnableMenu(AdApplicationFrame* frame, bool enable) { NativeMethods.s_menuEnabled = enable; }

	internal static unsafe Doc* ConstructDoc(Doc* doc)
	{
		doc->Constructed = 1;
		return doc;
	}

	internal static unsafe CRuntimeClass* GetDocThisClass()
	{
		if (ViewerModel.s_docClass == null)
		{
			ViewerModel.s_docClass = (CRuntimeClass*)Native.Block(sizeof(CRuntimeClass));
			ViewerModel.s_docClass->ClassName = (sbyte*)Marshal.StringToHGlobalAnsi("Doc");
			ViewerModel.s_docClass->ObjectSize = 648;
			ViewerModel.s_docClass->CreateObject = (void*)(delegate*<CObject*>)&CreateDocObject;
		}
		return ViewerModel.s_docClass;
	}

	internal static unsafe AFX_MSGMAP* GetDocThisMessageMap()
	{
		if (ViewerModel.s_docMessages == null)
		{
			ViewerModel.s_docMessages = (AFX_MSGMAP*)Native.Block(sizeof(AFX_MSGMAP));
		}
		return ViewerModel.s_docMessages;
	}

	// The document's state is also its kernel.
	internal static unsafe void* GetOpState(LcOmDoc* doc) => doc == null ? null : ViewerModel.State();
	internal static unsafe void* GetOpKernel(LcOmDoc* doc) => GetOpState(doc);
	internal static unsafe void* GetSavedState(DocState* doc) => doc == null ? null : ViewerModel.Saved();

	internal static unsafe void SetStateA(Doc* doc, void* state)
	{
		ViewerModel.s_appliedA = state;
		ViewerModel.s_kernelCurrent = false;
	}

	internal static unsafe void SetStateB(Doc* doc, void* state)
	{
		ViewerModel.s_appliedB = state;
		ViewerModel.s_kernelCurrent = false;
	}

	internal static unsafe void RedrawViews(Doc* doc, bool erase)
	{
		ViewerModel.s_refreshes++;
		Native.FromHwnd(Native.s_mainHwnd)?.Invalidate();
	}

	internal static unsafe void UseNames(LcOpState* state, WhichName names)
	{
		ViewerModel.s_names = names;
		ViewerModel.s_kernelCurrent = false;
	}

	internal static unsafe void UpdateOpKernel(LcOpKernelEx* kernel) { ViewerModel.s_kernelCurrent = true; }
	internal static unsafe void RefreshOpState(LcOpState* state) { ViewerModel.s_refreshes++; }
	internal static unsafe bool IsKernelCurrent(LcOpKernel* kernel) => ViewerModel.s_kernelCurrent;

	// With a model open the document has a current fragment; its path has an appearance with a
	// material.
	internal static unsafe LcOaFragment* GetCurrentFragment(Doc* doc) => Native.s_docPath == null ? null : (LcOaFragment*)ViewerModel.Object(0);
	internal static unsafe LcOaFragPath* GetFragPath(LcOaFragment* fragment) => fragment == null ? null : (LcOaFragPath*)ViewerModel.Object(1);
	internal static unsafe LcOglAppearance* FindAppearance(LcOpState* state, LcOaFragPath* path) => path == null ? null : (LcOglAppearance*)ViewerModel.Object(2);
	internal static unsafe LcOglMaterial* GetAppearanceMaterial(LcOglAppearance* appearance) => appearance == null ? null : (LcOglMaterial*)ViewerModel.Object(3);
	internal static unsafe void* GetSelectionTreeBar(LcOmFrame* frame) => frame == null ? null : ViewerModel.Object(4);
	internal static unsafe LcOmStateSelectionTreeCtrl* GetSelectionTreeCtrl(void* bar) => bar == null ? null : (LcOmStateSelectionTreeCtrl*)ViewerModel.Object(5);

	internal static unsafe bool IsMoving(MoveObject* move) => move->Moving;
	internal static unsafe void SetMoving(MoveObject* move, bool moving) { move->Moving = moving; }

	// Opens the named files into the document; all must exist.
	internal static unsafe bool OpenFiles(DocState* doc, ATL.FileNameList* files, bool addToRecent)
	{
		if (doc == null || files->Count == 0)
		{
			return false;
		}
		for (long i = 0; i < files->Count; i++)
		{
			if (!File.Exists(new string(files->Items[i])))
			{
				return false;
			}
		}
		Native.s_docPath = new string(files->Items[0]);
		Native.s_docModified = false;
		return true;
	}
}

// The model behind the one document.
internal static unsafe class ViewerModel
{
	internal static WebServicesObserver* s_observer;
	internal static CRuntimeClass* s_docClass;
	internal static AFX_MSGMAP* s_docMessages;
	internal static void* s_appliedA, s_appliedB;
	internal static bool s_kernelCurrent;
	internal static WhichName s_names;
	internal static int s_refreshes;
	private static void* s_state, s_saved;
	private static readonly void*[] s_objects = new void*[6];

	internal static void* State() => s_state != null ? s_state : (s_state = Native.Block(16));
	internal static void* Saved() => s_saved != null ? s_saved : (s_saved = Native.Block(16));
	internal static void* Object(int i) => s_objects[i] != null ? s_objects[i] : (s_objects[i] = Native.Block(16));
}
