internal partial class Module1
{
	/// <summary>
	/// Builds an iterator by storing the element pointer _Parg in the iterator's first 8 bytes. The
	/// owning container pointer _Pvector is accepted but never read, so the iterator is nothing
	/// more than that raw address.
	/// </summary>
	internal static unsafe std.HeadsUpFieldIterator* ConstructFromPointer(std.HeadsUpFieldIterator* self, LcFcHeadsUpDisplayField** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	/// <summary>
	/// Reinterprets the vector's own address as its allocator. The allocator is taken to sit at
	/// offset 0 of the vector, so no field is read and no memory is touched.
	/// </summary>
	internal static unsafe std.EditFieldAllocator* CastToEditFieldAllocator(std.EditFieldVector* self)
	{
		return (std.EditFieldAllocator*)self;
	}

	internal static unsafe void ReserveRangeUnused(std.EditFieldVector* self, LcFcHeadsUpDisplayEditField** first, LcFcHeadsUpDisplayEditField** last)
	{
	}

	internal static unsafe void ValidateRange(std.EditFieldVector* self, LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last)
	{
	}

	internal static unsafe void AssignIteratorUnused(std.EditFieldIterator* self, std.EditFieldIterator* _Right)
	{
	}

	internal static unsafe void AssignPointerUnused(std.HeadsUpFieldIterator* self, std.HeadsUpFieldIterator* _Right)
	{
	}

	internal static unsafe std.EditFieldAllocator* CastToEditFieldAllocator(std.EditFieldCompressedPair* self)
	{
		return (std.EditFieldAllocator*)self;
	}

	/// <summary>
	/// Compares the pointed-to ints but returns one of the two pointers, not a value. Ties go to
	/// _Left: with *_Left = 5 and *_Right = 5 the result is _Left.
	/// </summary>
	internal static unsafe int* MaxIntPointer(int* _Left, int* _Right)
	{
		int* result;
		if (*_Left >= *_Right)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	/// <summary>
	/// Same rule as MaxIntPointer: the larger pointee wins and _Left wins a tie, so 3 against 7
	/// yields _Right.
	/// </summary>
	internal static unsafe int* MaxIntPointerCopy(int* _Left, int* _Right)
	{
		int* result;
		if (*_Left >= *_Right)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static unsafe std.ForwardedValueA* ReturnSameForwardedValueA(std.ForwardedValueA* _Val)
	{
		return _Val;
	}

	internal static unsafe std.ForwardedValueB* ReturnSameForwardedValueB(std.ForwardedValueB* _Val)
	{
		return _Val;
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** ReturnSameEditFieldPointer(LcFcHeadsUpDisplayEditField** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** ReturnSameEditFieldPointerAlt(LcFcHeadsUpDisplayEditField** _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Copies one 8-byte pointer slot from value into _Ptr as a raw long. The allocator argument is
	/// not used.
	/// </summary>
	internal static unsafe void CopyPointerValue(std.EditFieldAllocator* allocator, LcFcHeadsUpDisplayEditField** _Ptr, LcFcHeadsUpDisplayEditField** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal static unsafe void DestroyRange(LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last, std.EditFieldAllocator* _Al)
	{
	}

	/// <summary>
	/// Forwards to CopyEditFieldPointers, which ends in CopyPointers; the vector address is passed
	/// as the allocator but the copy never reads it.
	/// </summary>
	internal static unsafe void CopyRangeTo(std.EditFieldVector* self, LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last, LcFcHeadsUpDisplayEditField** _Dest)
	{
		CopyEditFieldPointers(_First, _Last, _Dest, (std.EditFieldAllocator*)self);
	}

	/// <summary>
	/// Same copy as CopyRangeTo, but returns the end of the written range, _Dest plus (_Last -
	/// _First) elements, so a caller can keep appending from there.
	/// </summary>
	internal static unsafe LcFcHeadsUpDisplayEditField** CopyRangeToReturning(std.EditFieldVector* self, LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last, LcFcHeadsUpDisplayEditField** _Dest)
	{
		return CopyEditFieldPointers(_First, _Last, _Dest, (std.EditFieldAllocator*)self);
	}

	/// <summary>
	/// 2305843009213693951 is 2^61 - 1, the largest element count whose byte size (count * 8) still
	/// fits in a 64-bit unsigned value. The same bound appears in every max-size helper below.
	/// </summary>
	internal static unsafe ulong GetMaxSize(std.EditFieldVector* self)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** AllocateEditFieldArray(std.EditFieldAllocator* self, ulong _Count)
	{
		if (_Count > 2305843009213693951ul)
		{
			ThrowBadArrayLength();
		}
		ulong byteCount = _Count * 8ul;
		void* memory;
		if (byteCount >= 4096ul)
		{
			memory = AllocateLargeBlock(byteCount);
		}
		else if (byteCount != 0ul)
		{
			memory = @new(byteCount);
		}
		else
		{
			memory = null;
		}
		return (LcFcHeadsUpDisplayEditField**)memory;
	}

	internal static unsafe std.EditFieldAllocator* ReturnSameEditFieldAllocator(std.EditFieldAllocator* self)
	{
		return self;
	}

	internal static unsafe std.EditFieldAllocator* CastToEditFieldAllocatorAlt(std.EditFieldVector* self)
	{
		return (std.EditFieldAllocator*)self;
	}

	/// <summary>
	/// The IntegralTag argument only selects this overload; the copy is the same CopyPointers move
	/// used by CopyRangeTo.
	/// </summary>
	internal static unsafe void CopyRangeToWithAllocator(std.EditFieldVector* self, LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last, LcFcHeadsUpDisplayEditField** _Dest, std.IntegralTag tag)
	{
		CopyEditFieldPointers(_First, _Last, _Dest, (std.EditFieldAllocator*)self);
	}

	internal static unsafe ulong GetMaxSizeFromAllocator(std.EditFieldAllocator* allocator)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe std.EditFieldAllocator* CastToEditFieldAllocatorAlt(std.EditFieldCompressedPair* self)
	{
		return (std.EditFieldAllocator*)self;
	}

	/// <summary>
	/// Drops the element type so the address can be passed to byte-oriented helpers; the address
	/// value is unchanged.
	/// </summary>
	internal static unsafe void* ToVoidPointer(LcFcHeadsUpDisplayEditField** _It)
	{
		return (void*)_It;
	}

	/// <summary>
	/// Loads the pointer stored in the iterator slot _It, turning an iterator reference into the
	/// element address it holds.
	/// </summary>
	internal static unsafe LcFcHeadsUpDisplayEditField** DereferencePointer(LcFcHeadsUpDisplayEditField*** _It)
	{
		return *_It;
	}

	internal static unsafe void NoOpEditFieldContainerProxy(std.EditFieldContainerProxy* self)
	{
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** ReturnSameEditFieldPointerThird(LcFcHeadsUpDisplayEditField** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** DereferenceIteratorPointer(LcFcHeadsUpDisplayEditField*** _Val)
	{
		return *_Val;
	}

	internal static unsafe LcFcHeadsUpDisplayEditField** ReturnSameEditFieldPointerFourth(LcFcHeadsUpDisplayEditField** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void CopyPointerValueAlt(std.EditFieldAllocator* allocator, LcFcHeadsUpDisplayEditField** _Ptr, LcFcHeadsUpDisplayEditField** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	/// <summary>
	/// Placement form: returns _Where unchanged and ignores size and tag, so the caller constructs
	/// into memory it already owns and nothing is allocated here.
	/// </summary>
	internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeA.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Registers ExitCleanupCallback with _atexit_m, passing its address as an unmanaged function
	/// pointer so it runs when the module exits.
	/// </summary>
	internal static unsafe void RegisterExitHandler()
	{
		_atexit_m((delegate*<void>)(&ExitCleanupCallback));
	}

	internal static unsafe void RunExitCleanup()
	{
		InvokeModuleCleanup();
	}

	/// <summary>
	/// CompareStrings returns zero for equal strings, so only a zero result counts as equal; its
	/// sign for unequal strings is not used.
	/// </summary>
	internal static unsafe bool StringsEqual(ATL.WideStringRef* str1, char* psz2)
	{
		return CompareStrings(str1, psz2) == 0;
	}

	internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeB.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Registers ExitCleanupCallbackMath for module exit, in the same way as RegisterExitHandler.
	/// </summary>
	internal static unsafe void RegisterExitHandlerMath()
	{
		_atexit_m((delegate*<void>)(&ExitCleanupCallbackMath));
	}

	internal static unsafe void RunExitCleanupMath()
	{
		InvokeModuleCleanup();
	}

	/// <summary>
	/// Zero maps to 1, not 0, so the result is always either -1 or 1. Negative zero also gives 1,
	/// because -0.0 &lt; 0 is false.
	/// </summary>
	internal static double Sign(double dValue)
	{
		double result;
		if (dValue < 0d)
		{
			result = -1d;
		}
		else
		{
			result = 1d;
		}
		return result;
	}

	/// <summary>
	/// Scales by 10^iDecPlaces, adds 0.5 and floors, which rounds halves upward. For 2.345 with 2
	/// places: 234.5 + 0.5 = 235, floor 235, / 100 = 2.35. For -2.5 with 0 places: floor(-2.0) =
	/// -2, so negative halves move toward positive infinity. A negative iDecPlaces rounds to tens,
	/// hundreds and so on.
	/// </summary>
	internal static double RoundToDecimalPlaces(double dValue, int iDecPlaces)
	{
		double scale = System.Math.Pow(10d, (double)iDecPlaces);
		return System.Math.Floor(scale * dValue + 0.5) / scale;
	}

	/// <summary>
	/// Straight-line interpolation through (dX1, dY1) and (dX2, dY2). For (0,0), (10,20) and dX =
	/// 5: 5 * 20 / 10 + 0 = 10.
	/// </summary>
	internal static double InterpolateLinear(double dX1, double dY1, double dX2, double dY2, double dX)
	{
		double deltaX = dX2 - dX1;
		// When the two x values lie within 1e-6 of each other, dividing by deltaX would blow up,
		// so the midpoint of the two y values is returned instead, whatever dX is.
		if (System.Math.Abs(deltaX) < 1e-06)
		{
			return (dY1 + dY2) * 0.5;
		}
		// No clamping is applied, so a dX outside [dX1, dX2] extrapolates along the same line.
		return (dX - dX1) * (dY2 - dY1) / deltaX + dY1;
	}

	/// <summary>
	/// Non-negative distance between the two values; the argument order does not matter.
	/// </summary>
	internal static double AbsoluteDifference(double d1, double d2)
	{
		return System.Math.Abs(d1 - d2);
	}

	/// <summary>
	/// True only when d1 exceeds d2 by more than 1e-6. With d1 = 1.0000005 and d2 = 1 the gap is
	/// 5e-7, so the result is false.
	/// </summary>
	internal static bool IsGreaterThanTolerance(double d1, double d2)
	{
		bool result;
		if (d1 > d2 && System.Math.Abs(d1 - d2) > 1e-06)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Greater-or-equal under a 1e-6 tolerance. It is true when d1 is clearly larger, and it also
	/// falls through to IsApproximatelyEqual when the values are within 1e-6. With d1 = 0.9999995
	/// and d2 = 1 the result is true; with d1 = 0.99 it is false.
	/// </summary>
	internal static bool IsApproximatelyGreater(double d1, double d2)
	{
		if (d1 > d2 && System.Math.Abs(d1 - d2) > 1e-06)
		{
			return true;
		}
		return IsApproximatelyEqual(d1, d2, 1e-06);
	}

	/// <summary>
	/// The integer exponent is widened to double, so the result follows Math.Pow, including a
	/// negative _Right giving a reciprocal.
	/// </summary>
	internal static double PowerOf(double _Left, int _Right)
	{
		return System.Math.Pow(_Left, (double)_Right);
	}

	internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeC.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Registers ExitCleanupCallbackOsnapSettings for module exit, in the same way as the other
	/// register helpers.
	/// </summary>
	internal static unsafe void RegisterExitHandlerOsnapSettings()
	{
		_atexit_m((delegate*<void>)(&ExitCleanupCallbackOsnapSettings));
	}

	internal static unsafe void RunExitCleanupOsnapSettings()
	{
		InvokeModuleCleanup();
	}

	internal static unsafe void ClearFlagUnused(LcFcFlagHelper* self, int index)
	{
	}

	/// <summary>
	/// Flags live in the first 32-bit int of the helper, one bit per index. C# masks an int shift
	/// count to its low five bits, so index 33 tests the same bit as index 1.
	/// </summary>
	internal static unsafe bool GetFlag(LcFcFlagHelper* self, int index)
	{
		return ((1 << index) & *(int*)self) != 0;
	}

	/// <summary>
	/// The mask is built unsigned and then cast back to int, so index 31 sets the sign bit. For
	/// example, flags 0b0001 with index 3 set to true become 0b1001, and clearing index 3 again
	/// restores 0b0001.
	/// </summary>
	internal static unsafe void SetFlag(LcFcFlagHelper* self, int index, bool newValue)
	{
		uint mask = 1u << index;
		if (newValue)
		{
			*(int*)self = *(int*)self | (int)mask;
		}
		else
		{
			*(int*)self = *(int*)self & ~(int)mask;
		}
	}

	/// <summary>
	/// Writes every bit at once: -1 is all ones for true, and ~(-1) is 0 for false.
	/// </summary>
	internal static unsafe void SetAllFlags(LcFcFlagHelper* self, bool newValue)
	{
		int bits = -1;
		if (!newValue)
		{
			bits = ~bits;
		}
		*(int*)self = bits;
	}

	/// <summary>
	/// Clears one bit unconditionally, equivalent to SetFlag with false.
	/// </summary>
	internal static unsafe void ClearFlag(LcFcFlagHelper* self, int index)
	{
		*(int*)self = *(int*)self & ~(1 << index);
	}

	/// <summary>
	/// The enabled state is the first byte of the settings object; any nonzero byte reads as true.
	/// </summary>
	internal static unsafe bool GetOsnapEnabled(LcFcOsnapSettings* self)
	{
		return *(byte*)self != 0;
	}

	/// <summary>
	/// Writes the flag as a bool into the same first byte that GetOsnapEnabled reads.
	/// </summary>
	internal static unsafe void SetOsnapEnabled(LcFcOsnapSettings* self, bool enabled)
	{
		*(bool*)self = enabled;
	}

	/// <summary>
	/// Returns the shared osnapManager field, cast to the interface pointer type; no instance is
	/// created here.
	/// </summary>
	internal static unsafe ILcFcOsnapManager* GetOsnapManager()
	{
		return (ILcFcOsnapManager*)GetOsnapManagerInstance();
	}

	internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeD.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal static unsafe void delete(void* memory, void* place, PlacementScopeD.__clr_placement_new_t tag)
	{
	}

	/// <summary>
	/// Registers ExitCleanupCallbackOsnapManager for module exit.
	/// </summary>
	internal static unsafe void RegisterExitHandlerOsnapManager()
	{
		_atexit_m((delegate*<void>)(&ExitCleanupCallbackOsnapManager));
	}

	internal static unsafe void RunExitCleanupOsnapManager()
	{
		InvokeModuleCleanup();
	}

	/// <summary>
	/// The requested size is passed straight to MemoryAllocate with default alignment.
	/// </summary>
	internal static unsafe void* AllocateMemory616(ulong size)
	{
		return MemoryAllocate(size, LcUMemory.Alignment.Default);
	}

	/// <summary>
	/// The size given to MemoryFree is fixed at 616 bytes, whatever size was passed to
	/// AllocateMemory616, so the two sizes must agree for each block.
	/// </summary>
	internal static unsafe void FreeMemory616(void* p)
	{
		MemoryFree(p, 616ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe void* AllocateMemory584(ulong size)
	{
		return MemoryAllocate(size, LcUMemory.Alignment.Default);
	}

	/// <summary>
	/// As FreeMemory616, but with a fixed size of 584 bytes matched to AllocateMemory584.
	/// </summary>
	internal static unsafe void FreeMemory584(void* p)
	{
		MemoryFree(p, 584ul, LcUMemory.Alignment.Default);
	}

	/// <summary>
	/// The marker's first 8 bytes hold a pointer to its int data; that pointer is returned, not
	/// copied.
	/// </summary>
	internal static unsafe int* GetMarkerData(LcFcOsnapMarker* self)
	{
		return *(int**)self;
	}

	/// <summary>
	/// Vertex i sits at a 24-byte stride from the base address stored in the mesh's first 8 bytes,
	/// so vertex 2 is at base + 48. No bounds check is made on i.
	/// </summary>
	internal static unsafe LcLPos3f* GetHitMeshVertex(LcFcOsnapHitMesh* self, int i)
	{
		return (LcLPos3f*)(i * 24L + *(long*)self);
	}

	internal static unsafe void DrawOsnapHitMesh(LcFcOsnapHitMesh* self, LcOaViewer* viewer, LcLVec3f* markerColor)
	{
	}

	/// <summary>
	/// Treats the hit mesh node as a GI node and hands it to ReleaseGiNode, so the node must begin
	/// with that layout.
	/// </summary>
	internal static unsafe void ReleaseHitMeshNode(LcFcOsnapHitMeshNode* self)
	{
		ReleaseGiNode((LcFcGiNode*)self);
	}

	/// <summary>
	/// Returns the static osnapManager field as it stands; this file never assigns it.
	/// </summary>
	internal static unsafe LcFcOsnapManager* GetOsnapManagerInstance()
	{
		return osnapManager;
	}

	/// <summary>
	/// An iterator here is one 8-byte pointer, so resetting it writes zero into that slot.
	/// </summary>
	internal static unsafe std.OsnapIterator* ResetIteratorToNull(std.OsnapIterator* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// Returns true for any nonzero result from CompareOsnapHits, so a positive result and a
	/// negative result both count as less.
	/// </summary>
	internal static unsafe bool OsnapHitLess(LcFcOsnapHit* h1, LcFcOsnapHit* h2)
	{
		return CompareOsnapHits(h1, h2) != 0;
	}

	/// <summary>
	/// Ignores the viewer and modifier and returns the enum's zero value.
	/// </summary>
	internal static unsafe LcOpInputEnum.Cursor GetDefaultCursor(LcFcOsnapManager* self, LcOpKernelViewer* viewer, uint modifier)
	{
		return default(LcOpInputEnum.Cursor);
	}

	internal static unsafe std.OsnapHitIterator* ResetHitIteratorToNull(std.OsnapHitIterator* self)
	{
		*(long*)self = 0L;
		return self;
	}

	internal static unsafe void ApplyOsnapParts(LcFcOsnapManager* self, int parts, LcOpState.Access access)
	{
	}

	internal static unsafe void ApplyOsnapElement(LcFcOsnapManager* self, LcOpElementClass* el_data, int undo_flags, LcOpState.Access access)
	{
	}

	/// <summary>
	/// Pre-increment: advances by one 8-byte pointer slot and returns the same iterator, so calls
	/// can be chained.
	/// </summary>
	internal static unsafe std.OsnapHitIterator* AdvanceHitIterator(std.OsnapHitIterator* self)
	{
		*(long*)self = *(long*)self + 8L;
		return self;
	}

	/// <summary>
	/// The iterator's stored address is the element slot itself, so dereferencing just loads that
	/// address.
	/// </summary>
	internal static unsafe LcFcOsnapHit** DereferenceHitIterator(std.OsnapHitIterator* self)
	{
		return *(LcFcOsnapHit***)self;
	}

	/// <summary>
	/// Iterators are equal exactly when their stored addresses match; the owning container is not
	/// compared.
	/// </summary>
	internal static unsafe bool IteratorNotEqual(std.OsnapHitConstIterator* self, std.OsnapHitConstIterator* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal static unsafe std.OsnapHitConstIterator* ResetHitConstIteratorToNull(std.OsnapHitConstIterator* self)
	{
		*(long*)self = 0L;
		return self;
	}

	internal static unsafe std.OsnapIterator* AdvanceOsnapIterator(std.OsnapIterator* self)
	{
		*(long*)self = *(long*)self + 8L;
		return self;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapIterator(std.OsnapIterator* self)
	{
		return *(LcFcOsnap***)self;
	}

	internal static unsafe bool IteratorNotEqual(std.OsnapConstIterator* self, std.OsnapConstIterator* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	/// <summary>
	/// Byte difference shifted right by 3 gives an element count; for example, 40 - 16 = 24 bytes,
	/// and 24 &gt;&gt; 3 = 3 slots. The shift is arithmetic on a signed long, so when self is
	/// behind _Right an exact multiple of 8 such as -24 gives -3.
	/// </summary>
	internal static unsafe long IteratorDistance(std.OsnapConstIterator* self, std.OsnapConstIterator* _Right)
	{
		return *(long*)self - *(long*)_Right >> 3;
	}

	internal static unsafe std.OsnapConstIterator* ResetOsnapConstIteratorToNull(std.OsnapConstIterator* self)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// Indexes from the vector's first pointer, stored in its first 8 bytes, at pos * 8; position 3
	/// is base + 24. No bounds check is made.
	/// </summary>
	internal static unsafe ulong* GetUlongElementAt(std.UlongVector* self, ulong _Pos)
	{
		return (ulong*)((long)(_Pos * 8ul) + *(long*)self);
	}

	/// <summary>
	/// Goes through PushUlongBackCore, which reads the value before any growth of the vector.
	/// </summary>
	internal static unsafe void PushUlongBack(std.UlongVector* self, ulong* _Val)
	{
		PushUlongBackCore(self, _Val);
	}

	/// <summary>
	/// Removing from an empty vector does nothing; see PopPointerBack.
	/// </summary>
	internal static unsafe void PopUlongBack(std.UlongVector* self)
	{
		PopUlongBackCore(self);
	}

	/// <summary>
	/// Same indexing as GetUlongElementAt, for a vector of hit pointers.
	/// </summary>
	internal static unsafe LcFcOsnapHit** GetHitElementAt(std.OsnapHitVector* self, ulong _Pos)
	{
		return (LcFcOsnapHit**)((long)(_Pos * 8ul) + *(long*)self);
	}

	/// <summary>
	/// Produces begin(): the iterator receives the vector's first pointer, and result is returned
	/// so it can be used in place.
	/// </summary>
	internal static unsafe std.OsnapHitIterator* CopyHitIterator(std.OsnapHitVector* self, std.OsnapHitIterator* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void PushHitBack(std.OsnapHitVector* self, LcFcOsnapHit** _Val)
	{
		PushHitBackCore(self, _Val);
	}

	internal static unsafe void PopHitBack(std.OsnapHitVector* self)
	{
		PopHitBackCore(self);
	}

	internal static unsafe LcFcOsnap** GetOsnapElementAt(std.OsnapVector* self, ulong _Pos)
	{
		return (LcFcOsnap**)((long)(_Pos * 8ul) + *(long*)self);
	}

	internal static unsafe std.OsnapIterator* CopyOsnapIterator(std.OsnapVector* self, std.OsnapIterator* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal static unsafe void PushOsnapBack(std.OsnapVector* self, LcFcOsnap** _Val)
	{
		PushOsnapBackCore(self, _Val);
	}

	internal static unsafe void PopOsnapBack(std.OsnapVector* self)
	{
		PopOsnapBackCore(self);
	}

	/// <summary>
	/// Stores _Parg as the iterator's address; _Pvector is never read.
	/// </summary>
	internal static unsafe std.OsnapHitIterator* ConstructHitIterator(std.OsnapHitIterator* self, LcFcOsnapHit** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal static unsafe std.OsnapIterator* ConstructOsnapIterator(std.OsnapIterator* self, LcFcOsnap** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal static unsafe bool IteratorEquals(std.OsnapHitConstIterator* self, std.OsnapHitConstIterator* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	/// <summary>
	/// Moves one 8-byte element forward and returns self for chaining.
	/// </summary>
	internal static unsafe std.OsnapHitConstIterator* IncrementHitConstIterator(std.OsnapHitConstIterator* self)
	{
		*(long*)self = *(long*)self + 8L;
		return self;
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitConstIterator(std.OsnapHitConstIterator* self)
	{
		return *(LcFcOsnapHit***)self;
	}

	internal static unsafe std.OsnapHitConstIterator* ConstructHitConstIterator(std.OsnapHitConstIterator* self, LcFcOsnapHit** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal static unsafe void NoOpOsnapConstIteratorAssign(std.OsnapConstIterator* self, std.OsnapConstIterator* _Right)
	{
	}

	internal static unsafe bool IteratorEquals(std.OsnapConstIterator* self, std.OsnapConstIterator* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe std.OsnapConstIterator* IncrementOsnapConstIterator(std.OsnapConstIterator* self)
	{
		*(long*)self = *(long*)self + 8L;
		return self;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapConstIterator(std.OsnapConstIterator* self)
	{
		return *(LcFcOsnap***)self;
	}

	internal static unsafe std.OsnapConstIterator* ConstructOsnapConstIterator(std.OsnapConstIterator* self, LcFcOsnap** _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	/// <summary>
	/// The allocator is taken to share the vector's address, so this is a plain reinterpretation.
	/// </summary>
	internal static unsafe UlongAllocator* CastToUlongAllocator(std.UlongVector* self)
	{
		return (UlongAllocator*)self;
	}

	internal static unsafe void ReserveUlongRangeUnused(std.UlongVector* self, ulong* first, ulong* last)
	{
	}

	internal static unsafe void ValidateUlongRange(std.UlongVector* self, ulong* _First, ulong* _Last)
	{
	}

	internal static unsafe OsnapHitAllocator* CastToOsnapHitAllocator(std.OsnapHitVector* self)
	{
		return (OsnapHitAllocator*)self;
	}

	internal static unsafe void ReserveHitRangeUnused(std.OsnapHitVector* self, LcFcOsnapHit** first, LcFcOsnapHit** last)
	{
	}

	internal static unsafe void ValidateHitRange(std.OsnapHitVector* self, LcFcOsnapHit** _First, LcFcOsnapHit** _Last)
	{
	}

	internal static unsafe OsnapAllocator* CastToOsnapAllocator(std.OsnapVector* self)
	{
		return (OsnapAllocator*)self;
	}

	internal static unsafe void ReserveOsnapRangeUnused(std.OsnapVector* self, LcFcOsnap** first, LcFcOsnap** last)
	{
	}

	internal static unsafe void NoOpHitConstIteratorAssign(std.OsnapHitConstIterator* self, std.OsnapHitConstIterator* _Right)
	{
	}

	internal static unsafe UlongAllocator* CastToUlongAllocator(std.UlongCompressedPair* self)
	{
		return (UlongAllocator*)self;
	}

	/// <summary>
	/// Frees n * 8 bytes. n must equal the count passed to AllocateUlongBuffer, which
	/// PushPointerBack keeps by passing the old capacity.
	/// </summary>
	internal static unsafe void DeallocateUlongBuffer(UlongAllocator* self, ulong* p, ulong n)
	{
		MemoryFree((void*)p, n * 8ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe OsnapHitAllocator* CastToOsnapHitAllocator(std.OsnapHitCompressedPair* self)
	{
		return (OsnapHitAllocator*)self;
	}

	/// <summary>
	/// Hit-buffer version of DeallocateUlongBuffer; the freed size is also n * 8.
	/// </summary>
	internal static unsafe void DeallocateHitBuffer(OsnapHitAllocator* self, LcFcOsnapHit** p, ulong n)
	{
		MemoryFree((void*)p, n * 8ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe OsnapAllocator* CastToOsnapAllocator(std.OsnapCompressedPair* self)
	{
		return (OsnapAllocator*)self;
	}

	internal static unsafe void ValidateOsnapRange(std.OsnapVector* self, LcFcOsnap** _First, LcFcOsnap** _Last)
	{
	}

	/// <summary>
	/// Osnap-buffer version; n is the element count, converted to bytes here.
	/// </summary>
	internal static unsafe void DeallocateOsnapBuffer(OsnapAllocator* self, LcFcOsnap** p, ulong n)
	{
		MemoryFree((void*)p, n * 8ul, LcUMemory.Alignment.Default);
	}

	/// <summary>
	/// Ties go to _Left because the test is *_Right &gt;= *_Left; with 4 and 4 the result is _Left,
	/// and with 9 and 2 it is _Right.
	/// </summary>
	internal static unsafe long* MinLongPointer(long* _Left, long* _Right)
	{
		long* result;
		if (*_Right >= *_Left)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapIteratorB(std.OsnapIterator* _It)
	{
		return *(LcFcOsnap***)_It;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapIteratorC(std.OsnapIterator* _It)
	{
		return *(LcFcOsnap***)_It;
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitIteratorB(std.OsnapHitIterator* _It)
	{
		return *(LcFcOsnapHit***)_It;
	}

	internal static unsafe ulong* ReturnSameUlongPointer(ulong* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ulong* ReturnSameUlongPointerAlt(ulong* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ulong* ReturnSameUlongPointerThird(ulong* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Copies the 8-byte value through raw long writes; the allocator is ignored.
	/// </summary>
	internal static unsafe void CopyUlongValue(UlongAllocator* _Al, ulong* _Ptr, ulong* value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal static unsafe std.ForwardedValueC* ReturnSameForwardedValueC(std.ForwardedValueC* _Val)
	{
		return _Val;
	}

	internal static unsafe LcFcOsnapHit** ReturnSameHitPointer(LcFcOsnapHit** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnapHit** ReturnSameHitPointerAlt(LcFcOsnapHit** _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void CopyHitValue(OsnapHitAllocator* _Al, LcFcOsnapHit** _Ptr, LcFcOsnapHit** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal static unsafe std.ForwardedValueD* ReturnSameForwardedValueD(std.ForwardedValueD* _Val)
	{
		return _Val;
	}

	internal static unsafe LcFcOsnap** ReturnSameOsnapPointer(LcFcOsnap** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnap** ReturnSameOsnapPointerAlt(LcFcOsnap** _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void CopyOsnapValue(OsnapAllocator* _Al, LcFcOsnap** _Ptr, LcFcOsnap** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	/// <summary>
	/// Elements are plain 8-byte values with nothing to destroy, so the range is left untouched.
	/// </summary>
	internal static unsafe void DestroyUlongRange(ulong* _First, ulong* _Last, UlongAllocator* _Al)
	{
	}

	internal static unsafe void DestroyHitRange(LcFcOsnapHit** _First, LcFcOsnapHit** _Last, OsnapHitAllocator* _Al)
	{
	}

	internal static unsafe void DestroyOsnapRange(LcFcOsnap** _First, LcFcOsnap** _Last, OsnapAllocator* _Al)
	{
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitIteratorC(std.OsnapHitIterator* self)
	{
		return *(LcFcOsnapHit***)self;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapIteratorD(std.OsnapIterator* self)
	{
		return *(LcFcOsnap***)self;
	}

	/// <summary>
	/// Element-type wrapper over CopyPointers, used for ulong ranges.
	/// </summary>
	internal static unsafe void CopyUlongRangeTo(std.UlongVector* self, ulong* _First, ulong* _Last, ulong* _Dest)
	{
		CopyUlongPointers(_First, _Last, _Dest, (UlongAllocator*)self);
	}

	internal static unsafe ulong* CopyUlongRangeToReturning(std.UlongVector* self, ulong* _First, ulong* _Last, ulong* _Dest)
	{
		return CopyUlongPointers(_First, _Last, _Dest, (UlongAllocator*)self);
	}

	internal static unsafe ulong GetUlongMaxSize(std.UlongVector* self)
	{
		return 2305843009213693951ul;
	}

	/// <summary>
	/// Sizes the request at n * 8 bytes with default alignment. The dont_use hint is ignored, and
	/// the block is released with the same n through DeallocateUlongBuffer.
	/// </summary>
	internal static unsafe ulong* AllocateUlongBuffer(UlongAllocator* self, ulong n, void* dont_use)
	{
		return (ulong*)MemoryAllocate(n * 8ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe void CopyUlongToBuffer(UlongAllocator* self, ulong* p, ulong* val)
	{
		*(long*)p = *(long*)val;
	}

	internal static unsafe UlongAllocator* ReturnSameUlongAllocator(UlongAllocator* self)
	{
		return self;
	}

	internal static unsafe void CopyHitRangeTo(std.OsnapHitVector* self, LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest)
	{
		CopyHitPointers(_First, _Last, _Dest, (OsnapHitAllocator*)self);
	}

	internal static unsafe LcFcOsnapHit** CopyHitRangeToReturning(std.OsnapHitVector* self, LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest)
	{
		return CopyHitPointers(_First, _Last, _Dest, (OsnapHitAllocator*)self);
	}

	internal static unsafe ulong GetHitMaxSize(std.OsnapHitVector* self)
	{
		return 2305843009213693951ul;
	}

	/// <summary>
	/// Hit-pointer version of AllocateUlongBuffer, with the same n * 8 sizing.
	/// </summary>
	internal static unsafe LcFcOsnapHit** AllocateHitBuffer(OsnapHitAllocator* self, ulong n, void* dont_use)
	{
		return (LcFcOsnapHit**)MemoryAllocate(n * 8ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe void CopyHitToBuffer(OsnapHitAllocator* self, LcFcOsnapHit** p, LcFcOsnapHit** val)
	{
		*(long*)p = *(long*)val;
	}

	internal static unsafe OsnapHitAllocator* ReturnSameOsnapHitAllocator(OsnapHitAllocator* self)
	{
		return self;
	}

	internal static unsafe void CopyOsnapRangeTo(std.OsnapVector* self, LcFcOsnap** _First, LcFcOsnap** _Last, LcFcOsnap** _Dest)
	{
		CopyOsnapPointers(_First, _Last, _Dest, (OsnapAllocator*)self);
	}

	internal static unsafe LcFcOsnap** CopyOsnapRangeToReturning(std.OsnapVector* self, LcFcOsnap** _First, LcFcOsnap** _Last, LcFcOsnap** _Dest)
	{
		return CopyOsnapPointers(_First, _Last, _Dest, (OsnapAllocator*)self);
	}

	internal static unsafe ulong GetOsnapMaxSize(std.OsnapVector* self)
	{
		return 2305843009213693951ul;
	}

	/// <summary>
	/// Osnap-pointer version of AllocateUlongBuffer, with the same n * 8 sizing.
	/// </summary>
	internal static unsafe LcFcOsnap** AllocateOsnapBuffer(OsnapAllocator* self, ulong n, void* dont_use)
	{
		return (LcFcOsnap**)MemoryAllocate(n * 8ul, LcUMemory.Alignment.Default);
	}

	internal static unsafe void CopyOsnapToBuffer(OsnapAllocator* self, LcFcOsnap** p, LcFcOsnap** val)
	{
		*(long*)p = *(long*)val;
	}

	internal static unsafe OsnapAllocator* ReturnSameOsnapAllocator(OsnapAllocator* self)
	{
		return self;
	}

	internal static unsafe UlongAllocator* CastToUlongAllocatorAlt(std.UlongVector* self)
	{
		return (UlongAllocator*)self;
	}

	internal static unsafe void CopyUlongRangeToWithAllocator(std.UlongVector* self, ulong* _First, ulong* _Last, ulong* _Dest, std.IntegralTag tag)
	{
		CopyUlongPointers(_First, _Last, _Dest, (UlongAllocator*)self);
	}

	internal static unsafe ulong GetUlongAllocatorMaxSize(UlongAllocator* _Al)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe OsnapHitAllocator* CastToOsnapHitAllocatorAlt(std.OsnapHitVector* self)
	{
		return (OsnapHitAllocator*)self;
	}

	internal static unsafe void CopyHitRangeToWithAllocator(std.OsnapHitVector* self, LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest, std.IntegralTag tag)
	{
		CopyHitPointers(_First, _Last, _Dest, (OsnapHitAllocator*)self);
	}

	internal static unsafe ulong GetHitAllocatorMaxSize(OsnapHitAllocator* _Al)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe OsnapAllocator* CastToOsnapAllocatorAlt(std.OsnapVector* self)
	{
		return (OsnapAllocator*)self;
	}

	internal static unsafe void CopyOsnapRangeToWithAllocator(std.OsnapVector* self, LcFcOsnap** _First, LcFcOsnap** _Last, LcFcOsnap** _Dest, std.IntegralTag tag)
	{
		CopyOsnapPointers(_First, _Last, _Dest, (OsnapAllocator*)self);
	}

	internal static unsafe ulong GetOsnapAllocatorMaxSize(OsnapAllocator* _Al)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe UlongAllocator* CastToUlongAllocatorAlt(std.UlongCompressedPair* self)
	{
		return (UlongAllocator*)self;
	}

	internal static unsafe ulong GetUlongAllocatorMaxSizeAlt(UlongAllocator* self)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe OsnapHitAllocator* CastToOsnapHitAllocatorAlt(std.OsnapHitCompressedPair* self)
	{
		return (OsnapHitAllocator*)self;
	}

	internal static unsafe ulong GetHitAllocatorMaxSizeAlt(OsnapHitAllocator* self)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe OsnapAllocator* CastToOsnapAllocatorAlt(std.OsnapCompressedPair* self)
	{
		return (OsnapAllocator*)self;
	}

	internal static unsafe ulong GetOsnapAllocatorMaxSizeAlt(OsnapAllocator* self)
	{
		return 2305843009213693951ul;
	}

	internal static unsafe void NoOpOsnapIteratorRange(std.OsnapIterator* _First, std.OsnapIterator* _Last)
	{
	}

	/// <summary>
	/// Copies the address held in *_UIt into the iterator, so afterwards the iterator points where
	/// the unwrapped iterator pointed.
	/// </summary>
	internal static unsafe void AssignOsnapIterator(std.OsnapIterator* _It, LcFcOsnap*** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	internal static unsafe void NoOpHitIteratorRange(std.OsnapHitIterator* _First, std.OsnapHitIterator* _Last)
	{
	}

	internal static unsafe void NoOpUlongDeallocate(UlongAllocator* _Al, ulong* _Ptr)
	{
	}

	internal static unsafe void NoOpHitDeallocate(OsnapHitAllocator* _Al, LcFcOsnapHit** _Ptr)
	{
	}

	internal static unsafe void NoOpOsnapDeallocate(OsnapAllocator* _Al, LcFcOsnap** _Ptr)
	{
	}

	internal static unsafe void DeleteHitBuffer(LcFcOsnapHit** _Pbuf)
	{
		delete((void*)_Pbuf);
	}

	internal static unsafe ulong* DereferenceUlongIterator(ulong** _It)
	{
		return *_It;
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitIteratorD(LcFcOsnapHit*** _It)
	{
		return *_It;
	}

	internal static unsafe LcFcOsnap** DereferenceOsnapIteratorE(LcFcOsnap*** _It)
	{
		return *_It;
	}

	internal static unsafe void NoOpUlongContainerProxy(std.UlongContainerProxy* self)
	{
	}

	internal static unsafe void NoOpOsnapHitContainerProxy(std.OsnapHitContainerProxy* self)
	{
	}

	internal static unsafe void NoOpOsnapContainerProxy(std.OsnapContainerProxy* self)
	{
	}

	/// <summary>
	/// Unlike AssignOsnapIterator, this stores the given address itself rather than the value it
	/// points at.
	/// </summary>
	internal static unsafe void AssignOsnapConstIterator(std.OsnapConstIterator* self, LcFcOsnap** _It)
	{
		*(long*)self = (long)_It;
	}

	internal static unsafe void NoOpOsnapAllocatorSet(OsnapAllocator* self, LcFcOsnap** p)
	{
	}

	internal static unsafe void NoOpOsnapHitAllocatorSet(OsnapHitAllocator* self, LcFcOsnapHit** p)
	{
	}

	internal static unsafe void NoOpUlongAllocatorSet(UlongAllocator* self, ulong* p)
	{
	}

	internal static unsafe LcFcOsnap*** ReturnSameOsnapIteratorPointer(LcFcOsnap*** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnapHit** ReturnSameHitPointerB(LcFcOsnapHit** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnap** ReturnSameOsnapPointerB(LcFcOsnap** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnap** ReturnSameOsnapPointerC(LcFcOsnap** _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void NoOpOsnapIteratorProxy(std.OsnapIteratorProxy* self)
	{
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitIteratorE(LcFcOsnapHit*** _Val)
	{
		return *_Val;
	}

	/// <summary>
	/// _Off counts elements, not bytes: an offset of -2 moves the stored address back 16 bytes.
	/// </summary>
	internal static unsafe void AdvanceHitIteratorBy(LcFcOsnapHit*** _Where, long _Off)
	{
		*(long*)_Where = *(long*)_Where + _Off * 8L;
	}

	/// <summary>
	/// Rotates one step to the right when _Mid is _Last - 1. The value at _Mid is saved first
	/// because the move overwrites that slot. Then [_First, _Mid) is shifted to end at _Last, and
	/// the saved value goes into _First. For example, a b c d with _Mid on d becomes d a b c.
	/// </summary>
	internal static unsafe void RotateHitLeft(LcFcOsnapHit** _First, LcFcOsnapHit** _Mid, LcFcOsnapHit** _Last)
	{
		LcFcOsnapHit* midValue = *_Mid;
		MoveHitsBackward(_First, _Mid, _Last);
		*_First = midValue;
	}

	/// <summary>
	/// Rotates one step to the left when _Mid is _First + 1. *_First is saved, [_Mid, _Last) is
	/// copied down to _First, and the saved value goes into the slot MoveHitsForward returns, which
	/// is the end of the copied range. For example, a b c d becomes b c d a.
	/// </summary>
	internal static unsafe void RotateHitRight(LcFcOsnapHit** _First, LcFcOsnapHit** _Mid, LcFcOsnapHit** _Last)
	{
		long firstValue = *(long*)_First;
		*(long*)MoveHitsForward(_Mid, _Last, _First) = firstValue;
	}

	internal static unsafe LcFcOsnapHit** ReturnSameHitPointerC(LcFcOsnapHit** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void CopyHitValueAlt(OsnapHitAllocator* _Al, LcFcOsnapHit** _Ptr, LcFcOsnapHit** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal static unsafe LcFcOsnap** ReturnSameOsnapPointerD(LcFcOsnap** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void CopyOsnapValueAlt(OsnapAllocator* _Al, LcFcOsnap** _Ptr, LcFcOsnap** value)
	{
		*(long*)_Ptr = *(long*)value;
	}

	internal static unsafe void NoOpHitRange(LcFcOsnapHit** _First, LcFcOsnapHit** _Last)
	{
	}

	internal static unsafe LcFcOsnapHit*** ReturnSameHitIteratorPointer(LcFcOsnapHit*** _Arg)
	{
		return _Arg;
	}

	internal static unsafe long* ReturnSameLongPointer(long* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void** ReturnSameVoidPointer(void** _Arg)
	{
		return _Arg;
	}

	internal static unsafe LcFcOsnapHit** DereferenceHitIteratorF(LcFcOsnapHit*** _It)
	{
		return *_It;
	}

	internal static unsafe void AssignHitValue(LcFcOsnapHit** _Obj, LcFcOsnapHit** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal static unsafe void NoOpHitIteratorRangeB(LcFcOsnapHit*** _First, LcFcOsnapHit*** _Last)
	{
	}

	internal static unsafe void AssignHitIterator(LcFcOsnapHit*** _It, LcFcOsnapHit*** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	internal static unsafe LcFcOsnapHit** ReturnSameHitPointerD(LcFcOsnapHit** _Val)
	{
		return _Val;
	}

	internal static unsafe void* ToVoidPointerHit(LcFcOsnapHit** _It)
	{
		return (void*)_It;
	}

	internal static unsafe LcFcOsnapHit*** ReturnSameHitIteratorPointerB(LcFcOsnapHit*** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reverses [_First, _Last) in place by swapping 8-byte elements from both ends inward.
	/// </summary>
	internal static unsafe void ReverseHitRange(LcFcOsnapHit** _First, LcFcOsnapHit** _Last)
	{
		__std_reverse_trivially_swappable_8((void*)_First, (void*)_Last);
	}

	internal static unsafe void AssignHitIteratorB(LcFcOsnapHit*** _It, LcFcOsnapHit*** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	/// <summary>
	/// The temporary holds the left value so it survives the first write.
	/// </summary>
	internal static unsafe void SwapHitValues(LcFcOsnapHit** _Left, LcFcOsnapHit** _Right)
	{
		LcFcOsnapHit* leftValue = *_Left;
		*_Left = *_Right;
		*_Right = leftValue;
	}

	/// <summary>
	/// Shared manager pointer read by GetOsnapManagerInstance and GetOsnapManager.
	/// </summary>
	internal static unsafe LcFcOsnapManager* osnapManager;

	/// <summary>
	/// Strict test: a difference exactly equal to the tolerance counts as not equal.
	/// </summary>
	internal static bool IsApproximatelyEqual(double d1, double d2, double tolerance)
	{
		return System.Math.Abs(d1 - d2) < tolerance;
	}

	internal static void ThrowBadArrayLength()
	{
		// Raised by AllocateEditFieldArray when a count would overflow count * 8.
		throw new System.OverflowException("bad array new length");
	}

	internal static unsafe void* AllocateLargeBlock(ulong byteCount)
	{
		return @new(byteCount);
	}

	internal static void InvokeModuleCleanup()
	{
	}

	internal static void ExitCleanupCallback()
	{
	}

	internal static void ExitCleanupCallbackMath()
	{
	}

	internal static void ExitCleanupCallbackOsnapSettings()
	{
	}

	internal static void ExitCleanupCallbackOsnapManager()
	{
	}

	private static unsafe void* CopyPointers(void* _First, void* _Last, void* _Dest)
	{
		// A memmove of 8-byte elements: the copy runs backwards when the ranges overlap that way.
		long* first = (long*)_First, dest = (long*)_Dest;
		// Pointer subtraction on long* yields elements, not bytes; 32 bytes apart gives n = 4.
		long n = (long*)_Last - first;
		// Copying from the end first keeps source elements from being overwritten before they are
		// read when dest sits above first inside the same block.
		if (dest > first)
		{
			for (long i = n - 1; i >= 0; i--)
			{
				dest[i] = first[i];
			}
		}
		else
		{
			for (long i = 0; i < n; i++)
			{
				dest[i] = first[i];
			}
		}
		// Returns one past the last written element, the value the Returning copy helpers hand
		// back.
		return dest + n;
	}

	/// <summary>
	/// The allocator argument only selects the element type; the copy is the untyped CopyPointers
	/// move.
	/// </summary>
	internal static unsafe LcFcHeadsUpDisplayEditField** CopyEditFieldPointers(LcFcHeadsUpDisplayEditField** _First, LcFcHeadsUpDisplayEditField** _Last, LcFcHeadsUpDisplayEditField** _Dest, std.EditFieldAllocator* _Al)
	{
		return (LcFcHeadsUpDisplayEditField**)CopyPointers(_First, _Last, _Dest);
	}

	internal static unsafe ulong* CopyUlongPointers(ulong* _First, ulong* _Last, ulong* _Dest, UlongAllocator* _Al)
	{
		return (ulong*)CopyPointers(_First, _Last, _Dest);
	}

	internal static unsafe LcFcOsnapHit** CopyHitPointers(LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest, OsnapHitAllocator* _Al)
	{
		return (LcFcOsnapHit**)CopyPointers(_First, _Last, _Dest);
	}

	internal static unsafe LcFcOsnap** CopyOsnapPointers(LcFcOsnap** _First, LcFcOsnap** _Last, LcFcOsnap** _Dest, OsnapAllocator* _Al)
	{
		return (LcFcOsnap**)CopyPointers(_First, _Last, _Dest);
	}

	/// <summary>
	/// Copies [_First, _Last) so that it ends at _Dest and returns the new start. Moving 3 elements
	/// to end at _Dest writes _Dest - 3 through _Dest - 1.
	/// </summary>
	internal static unsafe LcFcOsnapHit** MoveHitsBackward(LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest)
	{
		LcFcOsnapHit** destFirst = _Dest - (_Last - _First);
		CopyPointers(_First, _Last, destFirst);
		return destFirst;
	}

	/// <summary>
	/// Copies [_First, _Last) to start at _Dest and returns the end of the written range.
	/// </summary>
	internal static unsafe LcFcOsnapHit** MoveHitsForward(LcFcOsnapHit** _First, LcFcOsnapHit** _Last, LcFcOsnapHit** _Dest)
	{
		return (LcFcOsnapHit**)CopyPointers(_First, _Last, _Dest);
	}

	/// <summary>
	/// vector::push_back over a {first, last, end} block of 8-byte elements. The value is read
	/// before any growth, since it may point into the vector; the capacity grows by half.
	/// </summary>
	private static unsafe void PushPointerBack(long** block, long value, delegate*<ulong, void*> allocate, delegate*<void*, ulong, void> deallocate)
	{
		// The block holds three pointers: block[0] is the first element, block[1] is one past the
		// last, and block[2] is the end of storage. Growth happens only when the vector is full.
		if (block[1] == block[2])
		{
			ulong size = (ulong)(block[1] - block[0]);
			ulong capacity = (ulong)(block[2] - block[0]);
			// A size at the max-size bound cannot grow any further.
			if (size == 2305843009213693951ul)
			{
				throw new System.InvalidOperationException("vector too long");
			}
			// For size 4 and capacity 4: max(5, 4 + 2) = 6. For capacity 0: max(1, 0) = 1. For
			// capacity 1: max(2, 1) = 2, so growth always makes room for at least one more
			// element. The min keeps the result at or below the bound.
			ulong newCapacity = System.Math.Min(System.Math.Max(size + 1ul, capacity + capacity / 2ul), 2305843009213693951ul);
			long* buffer = (long*)allocate(newCapacity);
			// Elements move into the new buffer before the old one is freed. An empty vector
			// copies nothing.
			CopyPointers(block[0], block[1], buffer);
			if (block[0] != null)
			{
				// Frees with the old capacity in elements, matching the count the buffer was
				// allocated with.
				deallocate(block[0], capacity);
			}
			// All three pointers are rebased onto the new buffer, keeping the size and taking the
			// new capacity.
			block[0] = buffer;
			block[1] = buffer + size;
			block[2] = buffer + newCapacity;
		}
		*block[1]++ = value;
	}

	private static unsafe void PopPointerBack(long** block)
	{
		// On an empty vector the end pointer is left alone, so popping never moves below the first
		// element.
		if (block[1] != block[0])
		{
			block[1]--;
		}
	}

	/// <summary>
	/// Adapts AllocateUlongBuffer to the function-pointer shape that PushPointerBack takes; the
	/// allocator and hint are passed as null.
	/// </summary>
	private static unsafe void* AllocateUlongs(ulong n)
	{
		return AllocateUlongBuffer(null, n, null);
	}

	/// <summary>
	/// Adapter for DeallocateUlongBuffer. Here n is the element count, which is converted to bytes
	/// inside.
	/// </summary>
	private static unsafe void DeallocateUlongs(void* p, ulong n)
	{
		DeallocateUlongBuffer(null, (ulong*)p, n);
	}

	private static unsafe void* AllocateHits(ulong n)
	{
		return AllocateHitBuffer(null, n, null);
	}

	private static unsafe void DeallocateHits(void* p, ulong n)
	{
		DeallocateHitBuffer(null, (LcFcOsnapHit**)p, n);
	}

	private static unsafe void* AllocateOsnaps(ulong n)
	{
		return AllocateOsnapBuffer(null, n, null);
	}

	private static unsafe void DeallocateOsnaps(void* p, ulong n)
	{
		DeallocateOsnapBuffer(null, (LcFcOsnap**)p, n);
	}

	/// <summary>
	/// Passes the ulong value as a raw long, together with the ulong allocate and free adapters.
	/// </summary>
	internal static unsafe void PushUlongBackCore(std.UlongVector* self, ulong* _Val)
	{
		PushPointerBack((long**)self, *(long*)_Val, &AllocateUlongs, &DeallocateUlongs);
	}

	/// <summary>
	/// Pushes the hit pointer's 8 bytes, using the hit buffer adapters.
	/// </summary>
	internal static unsafe void PushHitBackCore(std.OsnapHitVector* self, LcFcOsnapHit** _Val)
	{
		PushPointerBack((long**)self, *(long*)_Val, &AllocateHits, &DeallocateHits);
	}

	/// <summary>
	/// Pushes the osnap pointer's 8 bytes, using the osnap buffer adapters.
	/// </summary>
	internal static unsafe void PushOsnapBackCore(std.OsnapVector* self, LcFcOsnap** _Val)
	{
		PushPointerBack((long**)self, *(long*)_Val, &AllocateOsnaps, &DeallocateOsnaps);
	}

	/// <summary>
	/// Each pop helper reinterprets the vector as the three-pointer block that PopPointerBack
	/// expects.
	/// </summary>
	internal static unsafe void PopUlongBackCore(std.UlongVector* self)
	{
		PopPointerBack((long**)self);
	}

	internal static unsafe void PopHitBackCore(std.OsnapHitVector* self)
	{
		PopPointerBack((long**)self);
	}

	internal static unsafe void PopOsnapBackCore(std.OsnapVector* self)
	{
		PopPointerBack((long**)self);
	}
}
