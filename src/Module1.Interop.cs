/*
 * Supplies the native-side helpers that the rest of Module1 calls in place of C++ inline members,
 * treating most object pointers as raw memory whose first eight bytes hold a pointer, handle or
 * BSTR that the helper reads, writes or zeroes. Checked arithmetic helpers report overflow by
 * passing Win32 code 534 through HRESULT_FROM_WIN32, and they leave their output untouched on
 * failure. Ownership moves such as DetachHandle, MoveHandle and ReleasePage hand the stored value
 * to the caller and zero the source. Allocation helpers send requests of 4096 bytes or more to
 * AllocateLargeBlock, while bucket and node helpers free the same fixed byte counts they allocate.
 * Document helpers bracket their native calls with SetCOMAutomationAction(true) and
 * SetCOMAutomationAction(false), and cleanup routines are queued through _atexit_m.
 */
using cli;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.Pelvotor.Api;
using Autodesk.Pelvotor.Api.DocumentParts;
using Autodesk.Pelvotor.Api.Interop.ComApi;
using Autodesk.Pelvotor.Gui;
using Autodesk.Pelvotor.Internal.ApiImplementation;
using Autodesk.Pelvotor.OdViewDll;
using Pelvotor.Glue.Rest.Interop;

internal partial class Module1
{
    /// <summary>
    /// Placement form of new: the size is ignored and the caller's storage address comes back
    /// unchanged, so the object is built in memory the caller already owns.
    /// </summary>
    internal unsafe static void* @new(ulong __unnamed000, void* _Where, PlacementScopeE.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Same placement behaviour without the scope tag, and _Size is not checked against the storage
    /// behind _Where.
    /// </summary>
    internal unsafe static void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Values that are zero or negative as an int pass through unchanged, and that includes codes
    /// that already carry the high bit. Positive codes keep their low 16 bits and are combined with
    /// -2147024896, which is 0x80070000. For example 5 becomes 0x80070005, and 0x12345 becomes
    /// 0x80072345 because the bits above 16 are dropped.
    /// </summary>
    internal static int HRESULT_FROM_WIN32(uint x)
    {
        if ((int)x <= 0)
        {
            return (int)x;
        }
        return (int)(x & 65535U) | -2147024896;
    }

    /// <summary>
    /// Forwards unchanged to GetObjectW, with c as the byte size of the buffer at pv.
    /// </summary>
    internal unsafe static int GetObject(void* h, int c, void* pv)
    {
        return Module1.GetObjectW(h, c, pv);
    }

    /// <summary>
    /// Forwards all four arguments to the wide-character SendMessageW and returns its result as is.
    /// </summary>
    internal unsafe static long SendMessage(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
    {
        return Module1.SendMessageW(hWnd, Msg, wParam, lParam);
    }

    /// <summary>
    /// GetNextWindow is served by GetWindow, so nDirection is passed on as GetWindow's command
    /// argument.
    /// </summary>
    internal unsafe static HWND__* GetNextWindow(HWND__* hWnd, uint nDirection)
    {
        return Module1.GetWindow(hWnd, nDirection);
    }

    /// <summary>
    /// Math.Abs throws OverflowException for int.MinValue, because its magnitude does not fit in an
    /// int.
    /// </summary>
    internal static int abs(int _X)
    {
        return Math.Abs(_X);
    }

    internal unsafe static int AtlMultiplyUInt(uint* piResult, uint iLeft, uint iRight)
    {
        // The product is formed in 64 bits, where even uint.MaxValue squared fits, so the overflow
        // test is exact. For example 65536 times 65536 is 4294967296, one above uint.MaxValue, so
        // the error HRESULT comes back and *piResult keeps its old value. 65535 times 65537 is
        // 4294967295, which is stored with result 0.
        ulong num = (ulong)iLeft * (ulong)iRight;
        int result;
        if (num > uint.MaxValue)
        {
            result = Module1.HRESULT_FROM_WIN32(534U);
        }
        else
        {
            *piResult = (uint)num;
            result = 0;
        }
        return result;
    }

    internal unsafe static void AtlRaiseException(uint dwExceptionCode, uint dwExceptionFlags)
    {
        // No exception arguments are passed: the count is 0 and the argument pointer is null, so
        // only the code and flags reach RaiseException.
        Module1.RaiseException(dwExceptionCode, dwExceptionFlags, 0U, 0L);
    }

    internal static void AtlThrowImpl(int hr)
    {
        // One HRESULT, -2147024882, is routed to AfxThrowMemoryException. Every other value goes
        // to AfxThrowOleException with hr unchanged.
        if (hr == -2147024882)
        {
            Module1.AfxThrowMemoryException();
        }
        Module1.AfxThrowOleException(hr);
    }

    internal unsafe static int InitCriticalSection(ATL.CComCriticalSection* b)
    {
        int result = 0;
        // b is handed to InitializeCriticalSectionEx as the critical section itself, so that
        // structure occupies the start of b's storage. The spin count and the flags are both 0,
        // and a zero return signals failure.
        if (Module1.InitializeCriticalSectionEx((_RTL_CRITICAL_SECTION*)b, 0U, 0U) == 0)
        {
            uint lastError;
            uint value;
            // GetLastError has to be read straight after InitializeCriticalSectionEx fails, before any
            // other Win32 call can overwrite it. The branch below applies the same mapping as
            // HRESULT_FROM_WIN32, because 2147942400 is 0x80070000.
            if ((int)(lastError = Module1.GetLastError()) <= 0)
            {
                value = lastError;
            }
            else
            {
                value = ((lastError & 65535U) | 2147942400U);
            }
            result = (int)value;
        }
        // Returns 0 when InitializeCriticalSectionEx succeeds. Otherwise it returns the mapped last
        // error.
        return result;
    }

    /// <summary>
    /// DeleteCriticalSection reports nothing, so 0 is returned unconditionally. This pairs with
    /// InitCriticalSection.
    /// </summary>
    internal unsafe static int TermCriticalSection(ATL.CComCriticalSection* b)
    {
        Module1.DeleteCriticalSection((_RTL_CRITICAL_SECTION*)b);
        return 0;
    }

    internal unsafe static char* CopyBstr(ATL.CComBSTR* b)
    {
        // The first eight bytes of b hold the BSTR pointer. A null pointer yields null without
        // allocating. Otherwise SysAllocStringByteLen copies the same byte length, so content is
        // copied by length and not up to the first null character. The caller owns the copy and
        // releases it with SysFreeString.
        ulong num = (ulong)(*(long*)b);
        char* result;
        if (num == 0UL)
        {
            result = null;
        }
        else if (num != 0UL)
        {
            uint len = Module1.SysStringByteLen(num);
            result = Module1.SysAllocStringByteLen(*(long*)b, len);
        }
        else
        {
            result = Module1.SysAllocStringByteLen(0L, 0U);
        }
        return result;
    }

    /// <summary>
    /// Only a null pointer counts as empty, so a non-null BSTR of length zero makes this return
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsBstrEmpty(ATL.CComBSTR* b)
    {
        return *(long*)b == 0L;
    }

    internal unsafe static int CopyVariant(ATL.CComVariant* b, tagVARIANT* pSrc)
    {
        // b is the destination of VariantCopy, and VariantCopy's HRESULT is passed back to the
        // caller.
        return Module1.VariantCopy((tagVARIANT*)b, pSrc);
    }

    /// <summary>
    /// The string manager pointer goes into the first field of b. Nothing else in the nil string
    /// data is set here.
    /// </summary>
    internal unsafe static void InitNilStringData(ATL.CNilStringData* b, ATL.IAtlStringMgr* pMgr)
    {
        *(long*)b = (long)pMgr;
    }

    /// <summary>
    /// Copies the single 64-bit span value and returns b, so chained assignments see the
    /// destination.
    /// </summary>
    [SpecialName]
    internal unsafe static ATL.CFileTimeSpan* AssignFileTimeSpan(ATL.CFileTimeSpan* b, ATL.CFileTimeSpan* span)
    {
        *(long*)b = *(long*)span;
        return b;
    }

    internal static int _AfxInitManaged()
    {
        return 0;
    }

    [SpecialName]
    internal unsafe static CDumpContext* AssignDumpContext(CDumpContext* b, CDumpContext* dcSrc)
    {
        // Nothing is copied from dcSrc, and b is returned unchanged.
        return b;
    }

    [SpecialName]
    internal unsafe static ATL.CHandle* MoveHandle(ATL.CHandle* b, ATL.CHandle* h)
    {
        // The source value is read before the source is cleared, so a self-move where b equals h
        // first zeroes the field and then writes the same handle back, leaving it intact. After a
        // move between two distinct objects, h holds zero and b holds the handle.
        void* value = (void*)(*(long*)h);
        *(long*)h = 0L;
        *(long*)b = (long)value;
        return b;
    }

    internal unsafe static void AttachHandle(ATL.CHandle* b, void* h)
    {
        *(long*)b = (long)h;
    }

    /// <summary>
    /// Returns the stored handle and zeroes the field, so b no longer refers to it and the caller
    /// takes it over. An empty b yields null.
    /// </summary>
    internal unsafe static void* DetachHandle(ATL.CHandle* b)
    {
        long result = *(long*)b;
        *(long*)b = 0L;
        return (void*)result;
    }

    internal unsafe static ATL.CAtlReleaseManagedClassFactories* ConstructReleaseManagedClassFactories(ATL.CAtlReleaseManagedClassFactories* b)
    {
        return b;
    }

    internal unsafe static void RegisterReleaseManagedClassFactoriesCleanup()
    {
        // Queues ReleaseManagedClassFactories to run when the module shuts down.
        Module1._atexit_m((delegate*<void>)&Module1.ReleaseManagedClassFactories);
    }

    internal unsafe static ATL.IAtlStringMgr* GetStringMgrInterface(ATL.CAtlStringMgr* b)
    {
        // A plain cast, so the returned interface address equals b and the interface is taken to
        // start at offset zero of CAtlStringMgr.
        return (ATL.IAtlStringMgr*)b;
    }

    internal static void InitializeStringMgr()
    {
    }

    internal unsafe static void DestroyStringMgr(ATL.CAtlStringMgr* b)
    {
    }

    /// <summary>
    /// Constructing the static initializer is what triggers InitAtlStringMgr.
    /// InitializeStringMgrStatics, InitializeStaticsA and InitializeStaticsB make the same call.
    /// </summary>
    internal unsafe static ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* ConstructStringMgrStaticInitializer(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* b)
    {
        Module1.InitAtlStringMgr();
        return b;
    }

    internal unsafe static void InitializeStringMgrStatics()
    {
        Module1.InitAtlStringMgr();
    }

    /// <summary>
    /// The native GDI+ path pointer becomes the wrapper's first field, with no status check.
    /// </summary>
    internal unsafe static void AttachGraphicsPath(Gdiplus.GraphicsPath* b, Gdiplus.GpPath* nativePath)
    {
        *(long*)b = (long)nativePath;
    }

    internal static int ComputePitch(int nWidth, int nBPP)
    {
        // The bit width of a row is rounded up to a multiple of 32 and then converted to bytes, so
        // the stride is a multiple of 4. For example a width of 10 at 24 bits per pixel is 240
        // bits. (240 + 31) / 32 gives 8 words, and times 4 that is 32 bytes, while 30 bytes would
        // hold the pixels alone.
        return (nWidth * nBPP + 31) / 32 * 4;
    }

    internal unsafe static ATL.ATLImplementationDetails.CImageStaticInitializer* ConstructImageStaticInitializer(ATL.ATLImplementationDetails.CImageStaticInitializer* b)
    {
        // GDI+ is started first, and its release is registered only after InitGdiPlus has
        // returned.
        Module1.InitGdiPlus();
        Module1.RegisterGdiPlusRelease();
        return b;
    }

    internal unsafe static void DestroyInitGdiPlus(ATL.CImage.CInitGDIPlus* b)
    {
        Module1.ReleaseGdiPlus(b);
    }

    internal static long MaxDuration()
    {
        // long.MaxValue serves as the largest representable duration count.
        return long.MaxValue;
    }

    internal unsafe static void DestroyExceptionPtr(std.exception_ptr* b)
    {
        Module1.__ExceptionPtrDestroy(b);
    }

    [SpecialName]
    internal unsafe static std.exception_ptr* AssignExceptionPtr(std.exception_ptr* b, std.exception_ptr* _Rhs)
    {
        // The copy is delegated to __ExceptionPtrCopy, and b is returned for chaining.
        Module1.__ExceptionPtrCopy(b, _Rhs);
        return b;
    }

    internal unsafe static void* AllocateBytes(ulong _Bytes)
    {
        // Plain heap allocation with no size split. It is released through delete, not through the
        // AllocateLargeBlock path.
        return Module1.@new(_Bytes);
    }

    internal unsafe static void DestroyContainerBase0(std._Container_base0* b)
    {
    }

    internal unsafe static void SwapContainerBase0(std._Container_base0* b, std._Container_base0* A_0)
    {
    }

    internal unsafe static void AllocContainerProxy0(std._Container_base0* b, std._Fake_allocator* A_0)
    {
    }

    internal unsafe static void AdoptIterator(std._Iterator_base12* b, std._Container_base12* _Parent)
    {
        // Copies the first field of the parent container into the iterator, or zeroes it when
        // _Parent is null, so an iterator without a container carries a null link.
        if (_Parent != null)
        {
            *(long*)b = *(long*)_Parent;
            return;
        }
        *(long*)b = 0L;
    }

    internal unsafe static std._Fake_proxy_ptr_impl* ConstructFakeProxy(std._Fake_proxy_ptr_impl* b, std._Fake_allocator* A_0, std._Container_base0* A_1)
    {
        return b;
    }

    internal unsafe static void DestroyFakeProxy(std._Fake_proxy_ptr_impl* b)
    {
    }

    [SpecialName]
    internal unsafe static std.gw* AssignGw(std.gw* b, std.gw* A_0)
    {
        return b;
    }

    internal unsafe static long ResolveWindowProcResult(long lAppFrameResult, HWND__* hWnd, uint uMsg, ulong wParam, long lParam)
    {
        // DefWindowProcW runs for every message, even when its result is thrown away. A non-zero
        // lAppFrameResult returns the default procedure's result, and zero returns 0. For example
        // lAppFrameResult 1 with a default result of 42 returns 42, while lAppFrameResult 0
        // returns 0.
        long num = Module1.DefWindowProcW(hWnd, uMsg, wParam, lParam);
        long result;
        if (lAppFrameResult != 0L)
        {
            result = num;
        }
        else
        {
            result = 0L;
        }
        return result;
    }

    internal unsafe static long DispatchAppFrameMessage(AdApplicationFrame* pAppFrame, HWND__* hWnd, uint uMsg, ulong wParam, long lParam)
    {
        long num;
        // A null frame is treated as if AppFrameWindowProc had returned 1, so the message then
        // gets the default procedure's result. DefWindowProcW is called after the frame handler in
        // each case, and a zero frame result makes the method return 0.
        if (pAppFrame != null)
        {
            num = Module1.AppFrameWindowProc(pAppFrame, hWnd, uMsg, wParam, lParam);
        }
        else
        {
            num = 1L;
        }
        long num2 = Module1.DefWindowProcW(hWnd, uMsg, wParam, lParam);
        long result;
        if (num != 0L)
        {
            result = num2;
        }
        else
        {
            result = 0L;
        }
        return result;
    }

    [SpecialName]
    internal unsafe static LcUAnonWeakReference* AssignAnonWeakReference(LcUAnonWeakReference* b, LcUAnonWeakReference* x)
    {
        // The assignment is done through the base weak-reference type, and b is returned for
        // chaining.
        Module1.AssignBaseWeakReference((LcUBaseWeakReference*)b, (LcUBaseWeakReference*)x);
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool LoadWebServices(WebServicesLoader* b)
    {
        // The observer is added and true is returned on every call, with nothing checked.
        Module1.AddWebServicesObserver();
        return true;
    }

    internal unsafe static void OnWebServicesChanged(WebServicesObserver* b, LcWebServicesManagerObserver.ChangeType change_type)
    {
        // Four change types map one to one onto AppFrameBridge events: SignedIn, SignedOut,
        // SigningOut and ServerTypeChanged. Any other value returns without raising an event.
        switch (change_type)
        {
        case LcWebServicesManagerObserver.ChangeType.SignedIn:
            AppFrameBridge.RaiseSignedIn();
            break;
        case LcWebServicesManagerObserver.ChangeType.SignedOut:
            AppFrameBridge.RaiseSignedOut();
            break;
        case LcWebServicesManagerObserver.ChangeType.SigningOut:
            AppFrameBridge.RaiseSigningOut();
            break;
        default:
            if (change_type != LcWebServicesManagerObserver.ChangeType.ServerTypeChanged)
            {
                return;
            }
            AppFrameBridge.RaiseServerTypeChanged();
            break;
        }
    }

    internal unsafe static void DestroyNa(std.na* b)
    {
    }

    internal unsafe static void DestroyNe(std.ne* b)
    {
    }

    internal unsafe static std.CharAllocator* GetAllocatorFromGx(std.gx* b)
    {
        return (std.CharAllocator*)b;
    }

    internal unsafe static std.CharAllocator* GetAllocatorFromGxAlt(std.gx* b)
    {
        return (std.CharAllocator*)b;
    }

    internal unsafe static void DestroyBxty(std.ne._Bxty* b)
    {
    }

    internal unsafe static std.CharAllocator* CopyAllocator(std.CharAllocator* b, std.CharAllocator* _Al)
    {
        return b;
    }

    internal unsafe static ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        // Ties return _Left, so for equal values the first pointer wins. For 3 and 5 it returns
        // _Right.
        if (*_Left >= *_Right)
        {
            return _Left;
        }
        return _Right;
    }

    internal unsafe static std.CharAllocator* GetAllocatorFromNa(std.na* b)
    {
        return (std.CharAllocator*)b;
    }

    internal unsafe static std.CharAllocator* GetAllocatorFromNaAlt(std.na* b)
    {
        return (std.CharAllocator*)b;
    }

    internal unsafe static void SwapGx(std.gx* b, std.gx* _Right)
    {
    }

    internal unsafe static ulong MaxSizeGx(std.gx* b)
    {
        // The maximum size for this type is long.MaxValue, which is below the ulong.MaxValue that
        // MaxSizeAllocator reports.
        return long.MaxValue;
    }

    internal unsafe static sbyte* AllocateChars(std.CharAllocator* b, ulong _Count)
    {
        void* result;
        // Requests of 4096 bytes or more go through AllocateLargeBlock, and smaller non-zero ones go
        // through new. A zero count yields null without allocating.
        if (_Count >= 4096UL)
        {
            result = Module1.AllocateLargeBlock(_Count);
        }
        else if (_Count != 0UL)
        {
            result = Module1.@new(_Count);
        }
        else
        {
            result = null;
        }
        return (sbyte*)result;
    }

    internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    internal unsafe static ulong MaxSizeAllocator(std.CharAllocator* A_0)
    {
        return ulong.MaxValue;
    }

    internal unsafe static int AtlAddULong(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        // The headroom test ulong.MaxValue - tLeft < tRight catches wrap-around without doing the
        // overflowing addition. For example tLeft equal to ulong.MaxValue - 1 and tRight 2 leave a
        // headroom of 1, which is below 2, so the error HRESULT is returned and *ptResult is left
        // as it was.
        if (ulong.MaxValue - tLeft < tRight)
        {
            return Module1.HRESULT_FROM_WIN32(534U);
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// Each ConstructTraceCategory helper ignores pszCategoryName and returns b unchanged, and none
    /// of them stores anything.
    /// </summary>
    internal unsafe static ATL.TraceCategory1* ConstructTraceCategory1(ATL.TraceCategory1* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory2* ConstructTraceCategory2(ATL.TraceCategory2* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory3* ConstructTraceCategory3(ATL.TraceCategory3* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory4* ConstructTraceCategory4(ATL.TraceCategory4* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory5* ConstructTraceCategory5(ATL.TraceCategory5* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory6* ConstructTraceCategory6(ATL.TraceCategory6* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory7* ConstructTraceCategory7(ATL.TraceCategory7* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory8* ConstructTraceCategory8(ATL.TraceCategory8* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory9* ConstructTraceCategory9(ATL.TraceCategory9* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory10* ConstructTraceCategory10(ATL.TraceCategory10* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory11* ConstructTraceCategory11(ATL.TraceCategory11* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory12* ConstructTraceCategory12(ATL.TraceCategory12* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory13* ConstructTraceCategory13(ATL.TraceCategory13* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory14* ConstructTraceCategory14(ATL.TraceCategory14* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory15* ConstructTraceCategory15(ATL.TraceCategory15* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory16* ConstructTraceCategory16(ATL.TraceCategory16* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory17* ConstructTraceCategory17(ATL.TraceCategory17* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory18* ConstructTraceCategory18(ATL.TraceCategory18* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory19* ConstructTraceCategory19(ATL.TraceCategory19* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory20* ConstructTraceCategory20(ATL.TraceCategory20* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory21* ConstructTraceCategory21(ATL.TraceCategory21* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory22* ConstructTraceCategory22(ATL.TraceCategory22* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static ATL.TraceCategory23* ConstructTraceCategory23(ATL.TraceCategory23* b, char* pszCategoryName)
    {
        return b;
    }

    internal unsafe static int AtlMultiplyULong(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        // A tLeft of zero is handled first because the check below divides by tLeft, and the
        // product is 0 for any tRight. Otherwise ulong.MaxValue / tLeft is the largest factor that
        // fits. With tLeft 2^32 that quotient is 2^32 - 1, so a tRight of 2^32 fails with the
        // error HRESULT and leaves *ptResult unchanged.
        if (tLeft == 0UL)
        {
            *ptResult = 0UL;
            return 0;
        }
        if (ulong.MaxValue / tLeft < tRight)
        {
            return Module1.HRESULT_FROM_WIN32(534U);
        }
        *ptResult = tLeft * tRight;
        return 0;
    }

    internal unsafe static int AtlAddInt(int* ptResult, int tLeft, int tRight)
    {
        // The output is written only when the check passes. On failure the error HRESULT is
        // returned instead. The test depends on the sign of tRight so that it never overflows.
        if (tRight > 0 ? tLeft > int.MaxValue - tRight : tLeft < int.MinValue - tRight)
        {
            // For example int.MaxValue plus 1 fails the first test, because int.MaxValue exceeds
            // int.MaxValue - 1. int.MinValue plus -1 fails the second, because int.MinValue is
            // below int.MinValue + 1. With tRight 0 the second test compares against int.MinValue
            // and never fails.
            return Module1.HRESULT_FROM_WIN32(534U);
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    internal unsafe static void DestroyMn(ATL.mn* b)
    {
        Module1.ded(b);
    }

    internal static int AlignUp(int n, uint nAlign)
    {
        // Rounds n up to the next multiple of nAlign, and the mask gives that result only when
        // nAlign is a power of two. The addition binds tighter than the &, so (13 + 7) & ~7 gives
        // 16 for n 13 and nAlign 8, and 16 stays 16.
        return n + (int)nAlign - 1 & ~((int)nAlign - 1);
    }

    internal unsafe static int AtlAddUInt(uint* ptResult, uint tLeft, uint tRight)
    {
        // uint.MaxValue - tLeft is the headroom, so 4000000000 plus 300000000 fails: the headroom
        // is 294967295, which is below 300000000.
        if (uint.MaxValue - tLeft < tRight)
        {
            return Module1.HRESULT_FROM_WIN32(534U);
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    internal unsafe static ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        // Ties also return _Left, as in MaxOf, so _Right is returned only when it is strictly
        // smaller.
        if (*_Right >= *_Left)
        {
            return _Left;
        }
        return _Right;
    }

    internal unsafe static std.CharAllocator* ForwardAllocator(std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyCharPtr(sbyte** _Obj)
    {
    }

    internal unsafe static void ConstructCharPtr(sbyte** _Obj, sbyte** b)
    {
        *_Obj = *b;
    }

    internal unsafe static sbyte* UnfancyChars(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static void CopyCharPtr(sbyte** _Obj, sbyte** b)
    {
        *_Obj = *b;
    }

    internal unsafe static std.ne* AddressOfNe(std.ne* _Val)
    {
        return _Val;
    }

    internal unsafe static std.ne* ForwardNe(std.ne* _Val)
    {
        return _Val;
    }

    internal static ulong IdentitySize(ulong _Count)
    {
        return _Count;
    }

    internal unsafe static void* AllocateAligned(ulong _Bytes)
    {
        // Uses the same size split as AllocateChars: 4096 bytes or more go to AllocateLargeBlock, 1 to
        // 4095 go to new, and 0 returns null.
        if (_Bytes >= 4096UL)
        {
            return Module1.AllocateLargeBlock(_Bytes);
        }
        if (_Bytes != 0UL)
        {
            return Module1.@new(_Bytes);
        }
        return null;
    }

    internal unsafe static std.ne._Bxty* ConstructBxty(std.ne._Bxty* b)
    {
        *(long*)b = 0L;
        return b;
    }

    internal unsafe static std.CharAllocator* ForwardAllocatorAlt(std.CharAllocator* _Arg)
    {
        return _Arg;
    }

    internal unsafe static sbyte** ForwardCharPtrRef(sbyte** _Val)
    {
        return _Val;
    }

    internal unsafe static void* VoidifyCharPtr(sbyte** _It)
    {
        return _It;
    }

    internal unsafe static sbyte** MoveCharPtr(sbyte** _Arg)
    {
        return _Arg;
    }

    internal unsafe static sbyte** ForwardCharPtr(sbyte** _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsAutomationAction()
    {
        // Reports ApplicationImpl.IsAutomationAction to native callers as a one-byte bool.
        return ApplicationImpl.IsAutomationAction;
    }

    internal unsafe static std.gy* ElementAt(std.aaz* b, ulong _Pos)
    {
        // The base address is read from b's first field and _Pos * 32 is added, so elements lie 32
        // bytes apart and _Pos 3 gives base + 96. _Pos must lie within the stored elements,
        // because it is not checked here.
        return (std.gy*)(*(long*)b + (long)(_Pos * 32UL));
    }

    internal unsafe static char* UnfancyWideChars(char* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, PlacementScopeH.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, PlacementScopeF.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void DestroyCriticalSectionObject(ATL.CComCriticalSection* b)
    {
    }

    internal unsafe static void RegisterStaticCleanupA()
    {
        // Queues CleanupStaticsA to run when the module shuts down.
        Module1._atexit_m((delegate*<void>)&Module1.CleanupStaticsA);
    }

    internal unsafe static void InitializeStaticsA()
    {
        Module1.InitAtlStringMgr();
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, PlacementScopeG.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void delete(void* A_0, void* A_1, PlacementScopeG.__clr_placement_new_t A_2)
    {
    }

    internal unsafe static ATL.CComBSTR* ConstructBstr(ATL.CComBSTR* b)
    {
        *(long*)b = 0L;
        return b;
    }

    internal unsafe static char* GetBstr(ATL.CComBSTR* b)
    {
        return (char*)(*(long*)b);
    }

    internal unsafe static char** GetBstrAddress(ATL.CComBSTR* b)
    {
        // Returns the address of the stored pointer, so a callee that writes a BSTR through it
        // fills b directly.
        return (char**)b;
    }

    internal unsafe static void FreeBstr(ATL.CComBSTR* b)
    {
        // SysFreeString releases the string, and the pointer in b is not cleared afterwards.
        Module1.SysFreeString(*(long*)b);
    }

    internal unsafe static void DestroyVariant(ATL.CComVariant* b)
    {
        // Both variant helpers clear through VariantClear. DestroyVariant discards the HRESULT
        // that ClearVariant passes back.
        Module1.VariantClear((tagVARIANT*)b);
    }

    internal unsafe static int ClearVariant(ATL.CComVariant* b)
    {
        return Module1.VariantClear((tagVARIANT*)b);
    }

    internal unsafe static void SerializeObject(CObject* b, CArchive* ar)
    {
    }

    internal unsafe static void FreeObjectMemory(void* p)
    {
        // Memory from AllocateObjectMemory comes back here. CreateDocObject uses this path when
        // Doc construction does not complete.
        Module1.delete(p);
    }

    internal unsafe static void* AllocateObjectMemory(ulong nSize)
    {
        return Module1.@new(nSize);
    }

    internal unsafe static void AssertValidObject(CObject* b)
    {
    }

    internal unsafe static void DumpObject(CObject* b, CDumpContext* dc)
    {
    }

    internal unsafe static void RegisterStaticCleanupB()
    {
        // Queues CleanupStaticsB to run when the module shuts down.
        Module1._atexit_m((delegate*<void>)&Module1.CleanupStaticsB);
    }

    internal unsafe static void InitializeStaticsB()
    {
        Module1.InitAtlStringMgr();
    }

    internal unsafe static void DocumentNoOp1(CDocument* b)
    {
    }

    internal unsafe static void DocumentNoOp2(CDocument* b)
    {
    }

    internal unsafe static void DocumentNoOp3(CDocument* b)
    {
    }

    internal unsafe static void DocumentNoOp4(CDocument* b)
    {
    }

    internal unsafe static void DocumentNoOp5(CDocument* b)
    {
    }

    internal unsafe static void DocumentNoOp6(CDocument* b)
    {
    }

    internal unsafe static void DoDataExchange(CWnd* b, CDataExchange* pDX)
    {
    }

    internal unsafe static int CreateDialogFromTemplate(CDialog* b, uint nIDTemplate, CWnd* pParentWnd)
    {
        // The template ID is cut to its low 16 bits before widening, so it is passed as a numeric
        // resource identifier. For example 0x10065 would be passed as 0x65.
        return Module1.CreateDialog(b, (ulong)((ushort)nIDTemplate), pParentWnd);
    }

    internal unsafe static int PropertySheetHandleWindow(CPropertySheet* b, HWND__* A_0)
    {
        // Reports 0 regardless of the window handle, while PropertySheetIsModal below reports 1.
        return 0;
    }

    internal unsafe static int PropertySheetIsModal(CPropertySheet* b)
    {
        return 1;
    }

    internal unsafe static void ReleaseDispatchDriver(COleDispatchDriver* b)
    {
        Module1.ReleaseDispatch(b);
    }

    internal static ulong IdentityLength(ulong _Len)
    {
        return _Len;
    }

    internal unsafe static void AdoptIteratorBase0(std._Iterator_base0* b, void* A_0)
    {
    }

    internal static uint CeilLog2(ulong _Value)
    {
        // Subtracting one before the floor and adding one after maps an exact power of two to its
        // own exponent. If FloorLog2 gives the floor of the base-2 logarithm, 8 yields 2 + 1 = 3
        // and 9 yields 3 + 1 = 4. A _Value of 0 wraps to ulong.MaxValue before FloorLog2 sees it.
        return Module1.FloorLog2(_Value - 1UL) + 1U;
    }

    internal unsafe static View* GetActiveView(DocState* b)
    {
        // The DocState pointer is passed to Native.GetActiveView as the document object, and the
        // result is cast to View.
        return (View*)Native.GetActiveView((LcOmDoc*)b);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OpenDocuments(DocState* b, ATL.FileNameList* filenames)
    {
        // Opens the list through OpenFiles with its third flag set to false.
        return Module1.OpenFiles(b, filenames, false);
    }

    internal unsafe static void SetPathName(DocState* b, char* lpszPathName, int bAddToMRU)
    {
    }

    internal unsafe static void ToggleMoveObject(MoveObject* b)
    {
        // Reads the moving state and writes its inverse, so two calls leave the object as it
        // started.
        bool flag = !Module1.IsMoving(b);
        Module1.SetMoving(b, flag);
    }

    internal unsafe static Frame* GetMainFrame()
    {
        return (Frame*)Native.GetMainFrame();
    }

    [SpecialName]
    internal unsafe static adb* AssignAdb(adb* b, adb* A_0)
    {
        return b;
    }

    internal unsafe static DispatchDriver* ConstructDispatchDriver(DispatchDriver* b)
    {
        Module1.ConstructOleDispatchDriver((COleDispatchDriver*)b);
        return b;
    }

    internal unsafe static void DestroyDispatchDriver(DispatchDriver* b)
    {
        Module1.ReleaseDispatch((COleDispatchDriver*)b);
    }

    internal unsafe static CObject* CreateDocObject()
    {
        // 648 bytes are reserved for the Doc before ConstructDoc builds it in place.
        Doc* ptr = (Doc*)Module1.@new(648UL);
        bool flag = false;
        Doc* result;
        try
        {
            if (ptr != null)
            {
                result = Module1.ConstructDoc(ptr);
                // The flag is set only after ConstructDoc returns. If ConstructDoc throws, the finally
                // block frees the raw block through FreeObjectMemory.
                flag = true;
            }
            else
            {
                // A null allocation yields a null object instead of calling ConstructDoc.
                result = null;
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                Module1.___CxxCallUnwindDelDtor((delegate*<void*, void>)&Module1.FreeObjectMemory, ptr);
            }
        }
        // The Doc pointer is returned as a CObject pointer with no offset applied.
        return (CObject*)result;
    }

    internal unsafe static CRuntimeClass* GetDocRuntimeClass()
    {
        return Module1.GetDocThisClass();
    }

    internal unsafe static AFX_MSGMAP* GetDocMessageMap(Doc* b)
    {
        return Module1.GetDocThisMessageMap();
    }

    internal unsafe static LcOmStateSelectionTreeCtrl* GetSelectionTree()
    {
        // With no main frame the result is null. Otherwise the selection tree bar is fetched from
        // the frame, and its tree control is returned.
        Frame* ptr = (Frame*)Native.GetMainFrame();
        if (ptr == null)
        {
            return null;
        }
        return Module1.GetSelectionTreeCtrl(Module1.GetSelectionTreeBar((LcOmFrame*)ptr));
    }

    internal unsafe static void UseDisplayNames(Doc* b)
    {
        // UseDisplayNames and UseInternalNames switch the document's op state between
        // WhichName.Display and WhichName.Internal.
        Module1.UseNames((LcOpState*)Module1.GetOpState((LcOmDoc*)b), WhichName.Display);
    }

    internal unsafe static void UseInternalNames(Doc* b)
    {
        Module1.UseNames((LcOpState*)Module1.GetOpState((LcOmDoc*)b), WhichName.Internal);
    }

    internal unsafe static void UpdateKernel(Doc* b)
    {
        // The op kernel fetched from the document is cast to LcOpKernelEx before UpdateOpKernel
        // runs.
        Module1.UpdateOpKernel((LcOpKernelEx*)Module1.GetOpKernel((LcOmDoc*)b));
    }

    internal unsafe static LcOglMaterial* GetCurrentMaterial(Doc* b)
    {
        // Returns null when GetCurrentFragment gives no fragment.
        return Module1.GetFragmentMaterial(b, Module1.GetCurrentFragment(b));
    }

    internal unsafe static LcOglMaterial* GetFragmentMaterial(Doc* b, LcOaFragment* fragment)
    {
        // Two cases give null: no fragment, or no appearance found for the fragment's path. The
        // lookup passes the document's op kernel cast as LcOpState.
        if (fragment != null)
        {
            LcOaFragPath* path = Module1.GetFragPath(fragment);
            LcOglAppearance* ptr = Module1.FindAppearance((LcOpState*)Module1.GetOpKernel((LcOmDoc*)b), path);
            if (ptr != null)
            {
                return Module1.GetAppearanceMaterial(ptr);
            }
        }
        return null;
    }

    internal unsafe static void ApplyStateA(Doc* b)
    {
        // The ApplyState helpers read the saved state through the DocState view of the same
        // document. The Clear helpers pass null to the same setters instead.
        Module1.SetStateA(b, Module1.GetSavedState((DocState*)b));
    }

    internal unsafe static void ClearStateA(Doc* b)
    {
        Module1.SetStateA(b, null);
    }

    internal unsafe static void ApplyStateB(Doc* b)
    {
        Module1.SetStateB(b, Module1.GetSavedState((DocState*)b));
    }

    internal unsafe static void ClearStateB(Doc* b)
    {
        Module1.SetStateB(b, null);
    }

    internal unsafe static void RefreshDocument(Doc* b)
    {
        // Redraws the views with the flag false, the same call that RefreshDocumentDefault makes.
        Module1.RedrawViews(b, false);
    }

    internal unsafe static void RefreshState(Doc* b)
    {
        Module1.RefreshOpState((LcOpState*)Module1.GetOpState((LcOmDoc*)b));
    }

    internal unsafe static int GetVisible(Doc* b)
    {
        // The query runs marked as a COM automation action. It gives 0 when GetAppMainWindow returns
        // no window.
        Native.SetCOMAutomationAction(true);
        int result = 0;
        HWND__* ptr = Module1.GetAppMainWindow();
        if (ptr != null)
        {
            // IsWindowVisible's value is returned as is, so a visible window can report any
            // non-zero value.
            result = Module1.IsWindowVisible(ptr);
        }
        Native.SetCOMAutomationAction(false);
        return result;
    }

    internal unsafe static void SetVisible(Doc* b, int bNewValue)
    {
        // While the bridge is closing, the call does nothing, not even the automation marking.
        if (!Bridge.Closing)
        {
            Native.SetCOMAutomationAction(true);
            // Only the exact value 1 removes a displayed splash screen. Any other non-zero value shows
            // the window without that step.
            if (bNewValue == 1 && Native.IsSplashScreenDisplayed(Native.GetApp()))
            {
                Native.RemoveSplashScreen(Native.GetApp());
            }
            HWND__* ptr = Module1.GetAppMainWindow();
            // With no window from GetAppMainWindow, only the automation marking takes effect.
            if (ptr != null)
            {
                int nCmdShow;
                // For example bNewValue 0 passes show command 0, while 1 and 2 both pass 9. Only 1
                // also removes the splash screen.
                if (bNewValue == 0)
                {
                    nCmdShow = 0;
                }
                else
                {
                    nCmdShow = 9;
                }
                Module1.ShowWindow(ptr, nCmdShow);
            }
            Native.SetCOMAutomationAction(false);
        }
    }

    internal unsafe static int QueryKernel(Doc* b)
    {
        Native.SetCOMAutomationAction(true);
        // The bool is returned as 1 or 0 once the automation marking has ended.
        bool result = Module1.IsKernelCurrent((LcOpKernel*)Module1.GetOpKernel((LcOmDoc*)b));
        Native.SetCOMAutomationAction(false);
        return result ? 1 : 0;
    }

    internal unsafe static void RefreshDocumentDefault(Doc* b)
    {
        Module1.RedrawViews(b, false);
    }

    internal unsafe static ATL.adj* GetAdj(ATL.adi* b)
    {
        // The adj pointer is the value held in the first field of b.
        return (ATL.adj*)(*(long*)b);
    }

    internal unsafe static void PushBack(std.aaz* b, std.gy* _Val)
    {
        Module1.EmplaceBack(b, _Val);
    }

    internal unsafe static void TidyVector(std.aaz* b)
    {
        Module1.FreeVectorStorage(b);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsEqual(std.ListConstIterator* b, std.ListConstIterator* _Right)
    {
        // Two iterators are equal when their first fields, the node pointers, are equal.
        return *(long*)b == *(long*)_Right;
    }

    internal unsafe static void DestroyList(std.List* b)
    {
        Module1.FreeListNodes(b);
    }

    internal unsafe static void DestroyHash(std.Hash* b)
    {
        Module1.FreeHashNodes(b);
    }

    internal unsafe static uint* GetAdoValue(std.ado* b)
    {
        return (uint*)b;
    }

    internal unsafe static CPropertyPage* ReleasePage(PageHolder* b)
    {
        // Hands the page pointer to the caller and empties the holder, so HasPage reports false
        // afterwards.
        long result = *(long*)b;
        *(long*)b = 0L;
        return (CPropertyPage*)result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasPage(PageHolder* b)
    {
        return *(long*)b != 0L;
    }

    internal unsafe static CPropertyPage* GetPage(PageHolder* b)
    {
        // Unlike ReleasePage, this leaves the page in the holder.
        return (CPropertyPage*)(*(long*)b);
    }

    internal unsafe static void AddPage(PageVector* b, CPropertyPage* x)
    {
        // The page is stored as an untyped pointer in the underlying void-pointer vector.
        // PagesBegin and PagesEnd cast those entries back to CPropertyPage pointers.
        Module1.VoidPtrVectorPushBack((LcUVoidPtrVector*)b, (void*)x);
    }

    internal unsafe static PageVector* ConstructPageVector(PageVector* b)
    {
        Module1.ConstructVoidPtrVector((LcUVoidPtrVector*)b);
        return b;
    }

    internal unsafe static void DestroyMz(std.mz* b)
    {
    }

    internal unsafe static void DestroyNd(std.nd* b)
    {
    }

    internal unsafe static ATL.adg* ConstructAdg(ATL.adg* b)
    {
        *(long*)b = 0L;
        return b;
    }

    internal unsafe static std.ads* GetVectorAllocator(std.aaz* b)
    {
        return (std.ads*)b;
    }

    internal unsafe static void DestroyRange(std.aaz* b, std.gy* A_0, std.gy* A_1)
    {
    }

    internal unsafe static std.ListIterator* CopyListIterator(std.Hash* b, std.ListIterator* c)
    {
        *(long*)c = *(long*)b;
        return c;
    }

    internal unsafe static adu* IdentityAdu(adu* b)
    {
        return b;
    }

    internal unsafe static std.adt* ConstructAdt(std.adt* b)
    {
        *(float*)b = 0f;
        return b;
    }

    internal unsafe static void DestroyPages(PageVector* b)
    {
        void** ptr = Module1.VoidPtrVectorEnd((LcUVoidPtrVector*)b);
        void** ptr2 = Module1.VoidPtrVectorBegin((LcUVoidPtrVector*)b);
        // PagesBegin and PagesEnd read the same pair, so DeletePages receives the begin pointer first
        // and the end pointer second.
        Module1.DeletePages(b, (CPropertyPage**)ptr2, (CPropertyPage**)ptr);
    }

    internal unsafe static std.nh* CastGyToNh(std.gy* b)
    {
        return (std.nh*)b;
    }

    internal unsafe static void DestroyNdBxty(std.nd._Bxty* b)
    {
    }

    internal unsafe static std.ListIterator* ConstructListIterator(std.ListIterator* b, std.ListNode* A_0, std.ListVal* A_1)
    {
        *(long*)b = (long)A_0;
        return b;
    }

    internal unsafe static std.ListConstIterator* ConstructConstListIterator(std.ListConstIterator* b, std.ListNode* A_0, std.ListVal* A_1)
    {
        *(long*)b = (long)A_0;
        return b;
    }

    internal unsafe static ATL.adi* ConstructAdi(ATL.adi* b)
    {
        *(long*)b = 0L;
        return b;
    }

    internal unsafe static std.ads* GetListAllocator(std.adz* b)
    {
        return (std.ads*)b;
    }

    internal unsafe static std.ListNodeIterator* ConstructListNodeIterator(std.ListNodeIterator* b, std.ListNode* _Pnode, std.ListVal* _Plist)
    {
        *(long*)b = (long)_Pnode;
        return b;
    }

    internal unsafe static BucketAllocator* GetBucketAllocator(std.BucketVector* b)
    {
        return (BucketAllocator*)b;
    }

    internal unsafe static void DeallocateBuckets(BucketAllocator* b, std.BucketIterator* p, ulong n)
    {
        // Frees n * 8 bytes, the size AllocateBuckets requests for n buckets, so n must match the
        // count used at allocation. For example 16 buckets are 128 bytes.
        Module1.MemoryFree(p, n * 8UL, LcUMemory.Alignment.Default);
    }

    internal unsafe static float* GetMaxLoadFactor(std.ade* b)
    {
        return (float*)b;
    }

    internal unsafe static ListNodeAllocator* GetNodeAllocator(std.Hash* b)
    {
        return (ListNodeAllocator*)b;
    }

    internal unsafe static std.BucketIterator* CopyBucketIterator(std.Hash* b, std.BucketIterator* c)
    {
        *(long*)c = *(long*)b;
        return c;
    }

    internal unsafe static CPropertyPage** PagesEnd(PageVector* b)
    {
        return (CPropertyPage**)Module1.VoidPtrVectorEnd((LcUVoidPtrVector*)b);
    }

    internal unsafe static CPropertyPage** PagesBegin(PageVector* b)
    {
        return (CPropertyPage**)Module1.VoidPtrVectorBegin((LcUVoidPtrVector*)b);
    }

    internal unsafe static std.nh* CastMzToNh(std.mz* b)
    {
        return (std.nh*)b;
    }

    internal unsafe static void SwapGy(std.gy* b, std.gy* _Right)
    {
    }

    internal unsafe static void AssignWideChar(char* _Left, char* _Right)
    {
        *_Left = *_Right;
    }

    internal unsafe static char* MoveWideChars(char* _First1, char* _First2, ulong _Count)
    {
        // _Count is in characters and memmove works in bytes, so the count is doubled, and 5
        // characters move 10 bytes. memmove allows the two ranges to overlap.
        Module1.memmove(_First1, _First2, _Count * 2UL);
        return _First1;
    }

    internal unsafe static std.BucketIterator* ConstructBucketIterator(std.BucketIterator* b, std.ListNode* A_0, std.ListVal* A_1)
    {
        *(long*)b = (long)A_0;
        return b;
    }

    internal unsafe static std.BucketIterator* AllocateBuckets(BucketAllocator* b, ulong n, void* dont_use)
    {
        // Each bucket takes 8 bytes, so n buckets request n * 8 bytes at default alignment.
        // dont_use is ignored.
        return (std.BucketIterator*)Module1.MemoryAllocate(n * 8UL, LcUMemory.Alignment.Default);
    }

    internal unsafe static ListNodeAllocator* GetNodeAllocatorAlt(std.aeg* b)
    {
        return (ListNodeAllocator*)b;
    }

    internal unsafe static float* GetLoadFactor(std.adt* b)
    {
        return (float*)b;
    }

    internal unsafe static std.ListNode* AllocateNodes(ListNodeAllocator* b, ulong n, void* dont_use)
    {
        // Nodes are 32 bytes each, so n nodes request n * 32 bytes. DeallocateNode gives back a
        // single node's 32 bytes.
        return (std.ListNode*)Module1.MemoryAllocate(n * 32UL, LcUMemory.Alignment.Default);
    }

    internal unsafe static std.gy* AddressOfGy(std.gy* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gy* ForwardGy(std.gy* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gy* UnfancyGy(std.gy* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static std.nh* ForwardNh(std.nh* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyBucketRange(std.BucketIterator* _First, std.BucketIterator* _Last)
    {
    }

    internal unsafe static void DeallocateNode(ListNodeAllocator* _Al, std.ListNode* _Ptr)
    {
        Module1.MemoryFree(_Ptr, 32UL, LcUMemory.Alignment.Default);
    }

    internal unsafe static std.ListVal* ForwardListVal(std.ListVal* _Val)
    {
        return _Val;
    }

    internal unsafe static std.aej* ConstructAej(std.aej* b, std._Zero_then_variadic_args_t __unnamed000, std._Zero_then_variadic_args_t* c, float* e)
    {
        *(float*)b = *e;
        return b;
    }

    internal unsafe static void DestroyWideCharPtr(char** _Obj)
    {
    }

    internal unsafe static void ConstructWideCharPtr(char** _Obj, char** b)
    {
        *_Obj = *b;
    }

    internal unsafe static std.BucketIterator* UnfancyBucket(std.BucketIterator** _It)
    {
        // Dereferences _It and returns the stored bucket pointer, not the address that was passed
        // in.
        return *_It;
    }

    internal unsafe static std.nd* AddressOfNd(std.nd* _Val)
    {
        return _Val;
    }

    internal unsafe static std.nd* ForwardNd(std.nd* _Val)
    {
        return _Val;
    }

    internal unsafe static void CopyNodePtr(std.ListNode** _Obj, std.ListNode** b)
    {
        *_Obj = *b;
    }

    internal unsafe static void DestroyAek(std.aek* b)
    {
    }
}
