/*
 * Calls Module1's pointer-level helpers directly: tolerance math, pointer max/min, flag bits and
 * snap settings, raw arrays with overflow checks, growing vectors, snap-hit range moves,
 * exit-handler registration and fixed-size memory blocks. Each vector test starts from a default
 * block and frees the buffer it used.
 */
using System;
using System.Linq;
using Xunit;

// The inline helpers of Module1, called as the program's own code calls them.
public unsafe class HelperTests
{
	[Fact]
	public void ToleranceMath()
	{
		// Sign gives 1 for NaN and for both zeros; only a negative value gives -1.
		Assert.Equal(1.0, Module1.Sign(double.NaN));
		Assert.Equal(1.0, Module1.Sign(0.0));
		Assert.Equal(1.0, Module1.Sign(-0.0));
		Assert.Equal(-1.0, Module1.Sign(-2.5));
		// Halves round toward positive infinity on both signs.
		Assert.Equal(2.13, Module1.RoundToDecimalPlaces(2.125, 2), 10);
		Assert.Equal(-2.12, Module1.RoundToDecimalPlaces(-2.125, 2), 10);
		Assert.Equal(15.0, Module1.InterpolateLinear(0.0, 10.0, 1.0, 20.0, 0.5));
		// Both x equal: the mean of the two y.
		Assert.Equal(15.0, Module1.InterpolateLinear(2.0, 10.0, 2.0, 20.0, 7.0));
		Assert.Equal(3.0, Module1.AbsoluteDifference(1.0, 4.0));
		// A difference of 1e-7 is within tolerance, so it is not "greater"; a difference of 0.1
		// is.
		Assert.False(Module1.IsGreaterThanTolerance(1.0000001, 1.0));
		Assert.True(Module1.IsGreaterThanTolerance(1.1, 1.0));
		Assert.False(Module1.IsGreaterThanTolerance(1.0, 1.1));
		// Approximately greater holds when the first value is larger, or is smaller by no more
		// than the tolerance.
		Assert.True(Module1.IsApproximatelyGreater(1.0, 1.0000001));
		Assert.False(Module1.IsApproximatelyGreater(1.0, 1.1));
		Assert.Equal(8.0, Module1.PowerOf(2.0, 3));
	}

	[Fact]
	public void MaxAndMinReturnTheLeftPointerOnATie()
	{
		// Equal values at different addresses let the pointer comparison show which argument was
		// returned.
		int a = 5, b = 5, f = 6;
		Assert.True(Module1.MaxIntPointer(&a, &b) == &a);
		Assert.True(Module1.MaxIntPointerCopy(&a, &b) == &a);
		Assert.True(Module1.MaxIntPointer(&a, &f) == &f);
		Assert.True(Module1.MaxIntPointerCopy(&a, &f) == &f);
		long c = 7, d = 7, e = 3;
		Assert.True(Module1.MinLongPointer(&c, &d) == &c);
		Assert.True(Module1.MinLongPointer(&c, &e) == &e);
	}

	[Fact]
	public void FlagsAndSnapSettings()
	{
		// Setting or clearing one bit leaves its neighbours alone.
		LcFcFlagHelper flags = default;
		Module1.SetFlag(&flags, 3, true);
		Module1.SetFlag(&flags, 4, true);
		Assert.True(Module1.GetFlag(&flags, 3));
		Assert.False(Module1.GetFlag(&flags, 2));
		Module1.SetFlag(&flags, 3, false);
		Assert.False(Module1.GetFlag(&flags, 3));
		Assert.True(Module1.GetFlag(&flags, 4));
		Module1.ClearFlag(&flags, 4);
		Assert.False(Module1.GetFlag(&flags, 4));
		Module1.SetAllFlags(&flags, true);
		// SetAllFlags sets bit 31 too, so the flag word holds at least 32 bits.
		Assert.True(Module1.GetFlag(&flags, 31));
		Module1.ClearFlag(&flags, 5);
		Assert.False(Module1.GetFlag(&flags, 5));
		Assert.True(Module1.GetFlag(&flags, 4) && Module1.GetFlag(&flags, 6));
		Module1.SetAllFlags(&flags, false);
		Assert.False(Module1.GetFlag(&flags, 0) || Module1.GetFlag(&flags, 31));
		// Any nonzero enabled byte counts as on.
		LcFcOsnapSettings settings = default;
		Module1.SetOsnapEnabled(&settings, true);
		Assert.True(Module1.GetOsnapEnabled(&settings));
		Module1.SetOsnapEnabled(&settings, false);
		Assert.False(Module1.GetOsnapEnabled(&settings));
		*(byte*)&settings = 2;
		Assert.True(Module1.GetOsnapEnabled(&settings));
	}

	[Fact]
	public void AnArrayLengthPastTheMaximumThrows()
	{
		// The length 2^61 times 8 bytes per pointer is 2^64, which overflows; GetMaxSize later
		// reports 2^61 - 1. A length of zero allocates nothing and returns null.
		Assert.Throws<OverflowException>(() => { Module1.AllocateEditFieldArray(null, 2305843009213693952ul); });
		Assert.True(Module1.AllocateEditFieldArray(null, 0ul) == null);
	}

	[Fact]
	public void EditFieldVectorCopiesItsRange()
	{
		var fields = Module1.AllocateEditFieldArray(null, 600ul);
		for (long i = 0; i < 600; i++)
		{
			// The pointers are just the numbers 1 to 600, and they are never dereferenced.
			fields[i] = (LcFcHeadsUpDisplayEditField*)(i + 1);
		}
		var copy = Module1.AllocateEditFieldArray(null, 600ul);
		std.EditFieldVector block = default;
		// The copy returns the end of the destination, and the last slot holds 600.
		var end = Module1.CopyRangeToReturning(&block, fields, fields + 600, copy);
		Assert.True(end == copy + 600);
		Assert.Equal(600L, (long)copy[599]);
		Assert.Equal(2305843009213693951ul, Module1.GetMaxSize(&block));
		Module1.delete(fields);
		Module1.delete(copy);
	}

	[Fact]
	public void PushBackGrowsPastCapacityKeepingOrder()
	{
		std.UlongVector block = default;
		for (ulong i = 0; i < 10; i++)
		{
			ulong v = i * 3;
			// Pushes the values 0, 3, ..., 27.
			Module1.PushUlongBack(&block, &v);
		}
		// Pushing an element of the vector itself while it grows keeps the value read first.
		Module1.PushUlongBack(&block, Module1.GetUlongElementAt(&block, 4));
		// Element 4 holds 12, so after the push there are 11 elements with 12 last. The capacity
		// asserted next is 13, the same count passed to DeallocateUlongBuffer.
		Assert.Equal(11L, ((long)block.Last - (long)block.First) / 8);
		Assert.Equal(13L, ((long)block.End - (long)block.First) / 8);
		for (ulong i = 0; i < 10; i++)
		{
			Assert.Equal(i * 3, *Module1.GetUlongElementAt(&block, i));
		}
		Assert.Equal(12ul, *Module1.GetUlongElementAt(&block, 10));
		Module1.PopUlongBack(&block);
		Assert.Equal(10L, ((long)block.Last - (long)block.First) / 8);
		Module1.DeallocateUlongBuffer(null, (ulong*)block.First, 13);
	}

	[Fact]
	public void SnapHitsOrderAndMove()
	{
		var hits = new LcFcOsnapHit[4];
		std.OsnapHitVector vector = default;
		fixed (LcFcOsnapHit* h = hits)
		{
			for (int i = 0; i < 4; i++)
			{
				// The distances are 4, 3, 2, 1, so the last hit is the nearest. OsnapHitLess is
				// strict, so a hit is never less than itself.
				h[i].Distance = 4 - i;
				LcFcOsnapHit* p = h + i;
				Module1.PushHitBack(&vector, &p);
			}
			var v = (LcFcOsnapHit**)vector.First;
			Assert.True(Module1.OsnapHitLess(v[3], v[0]));
			Assert.False(Module1.OsnapHitLess(v[0], v[0]));
			// Reversing gives the distances 1, 2, 3, 4.
			Module1.ReverseHitRange(v, v + 4);
			Assert.Equal(1.0, v[0]->Distance);
			Assert.Equal(4.0, v[3]->Distance);
			// The element at mid moves to first, the rest shift right by one.
			Module1.RotateHitLeft(v, v + 2, v + 3);
			Assert.Equal(new[] { 3.0, 1.0, 2.0, 4.0 }, new[] { v[0]->Distance, v[1]->Distance, v[2]->Distance, v[3]->Distance });
			// Over v[0..3), the order 3, 1, 2 becomes 1, 2, 3.
			Module1.RotateHitRight(v, v + 1, v + 3);
			Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, new[] { v[0]->Distance, v[1]->Distance, v[2]->Distance, v[3]->Distance });
			Module1.SwapHitValues(v, v + 3);
			Assert.Equal(new[] { 4.0, 1.0 }, new[] { v[0]->Distance, v[3]->Distance });
			Assert.True(Module1.GetHitElementAt(&vector, 3) == v + 3);
			Module1.PopHitBack(&vector);
			// The capacity in pointers is the buffer span in bytes divided by 8.
			Module1.DeallocateHitBuffer(null, v, (ulong)(((long)vector.End - (long)vector.First) / 8));
		}
	}

	/// <summary>
	/// Counts the entries equal to the callback while holding the list's lock.
	/// </summary>
	static int ExitEntries(IntPtr callback)
	{
		lock (Module1.s_exitList)
		{
			return Module1.s_exitList.Count(e => e == callback);
		}
	}

	[Fact]
	public void ExitHandlersRegisterOnceAndMemoryBlocksAreUsable()
	{
		// Each registration adds its own callback to the exit list once; the list runs at process exit.
		Action[] registrations = { Module1.RegisterExitHandler, Module1.RegisterExitHandlerMath, Module1.RegisterExitHandlerOsnapSettings, Module1.RegisterExitHandlerOsnapManager };
		// Function pointers are cast to IntPtr so they compare equal to the entries in the exit
		// list.
		IntPtr[] callbacks = { (IntPtr)(delegate*<void>)&Module1.ExitCleanupCallback, (IntPtr)(delegate*<void>)&Module1.ExitCleanupCallbackMath,
			(IntPtr)(delegate*<void>)&Module1.ExitCleanupCallbackOsnapSettings, (IntPtr)(delegate*<void>)&Module1.ExitCleanupCallbackOsnapManager };
		for (int i = 0; i < registrations.Length; i++)
		{
			int before = ExitEntries(callbacks[i]);
			registrations[i]();
			Assert.Equal(before + 1, ExitEntries(callbacks[i]));
		}
		Module1.RunExitCleanup();
		// Writing the first and last byte shows that the whole requested size can be used.
		byte* block = (byte*)Module1.AllocateMemory616(616);
		block[0] = 1;
		block[615] = 2;
		Assert.Equal(3, block[0] + block[615]);
		Module1.FreeMemory616(block);
		block = (byte*)Module1.AllocateMemory584(584);
		block[0] = 1;
		block[583] = 2;
		Assert.Equal(3, block[0] + block[583]);
		Module1.FreeMemory584(block);
		fixed (char* text = "abc")
		fixed (char* other = "abd")
		{
			ATL.WideStringRef s = new ATL.WideStringRef { Data = text };
			// "abc" and "abd" differ only in their last character.
			Assert.True(Module1.StringsEqual(&s, text));
			Assert.False(Module1.StringsEqual(&s, other));
		}
	}
}
