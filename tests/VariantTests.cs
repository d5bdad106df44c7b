/*
 * Checks Variant: round trips for each integer, float, bool and char kind plus enum, IntPtr,
 * UIntPtr, Guid, string and int*, the typed setters sharing one 64-bit word that an object store
 * clears, and the sign, enum, bool and IntPtr conversion rules.
 */
using System;
using System.Reflection;
using Runtime.Members;
using Xunit;

public class VariantTests
{
	[Fact]
	public unsafe void FromObjectAndToObjectRoundTripEveryKindOfValue()
	{
		int number = 7;
		object[] values = { true, 'x', (sbyte)-3, (byte)200, (short)-1, (ushort)65000, -5, 4000000000u, long.MinValue, ulong.MaxValue, 1.5f, 2.25, DayOfWeek.Friday, new IntPtr(-2), new UIntPtr(9), Guid.NewGuid(), "text" };
		foreach (object value in values)
		{
			Assert.Equal(value, Variant.FromObject(value, value.GetType()).ToObject(value.GetType()));
		}
		object pointer = Variant.FromObject(Pointer.Box(&number, typeof(int*)), typeof(int*)).ToObject(typeof(int*));
		Assert.Equal(7, *(int*)Pointer.Unbox(pointer));
	}

	[Fact]
	public void TypedSettersShareOneWordAndObjectSlotClearsIt()
	{
		Variant cell = default(Variant);
		cell.SetUIntValue(0x100);
		cell.SetByteValue(1);
		// 0x100 then a byte 1 gives 0x101, since the byte write touches only the low eight bits.
		Assert.Equal(0x101UL, cell.GetBits64());
		cell.SetObjectValue("x");
		Assert.Equal(0UL, cell.GetBits64());
		cell.SetDoubleValue(1.0);
		Assert.Null(cell.GetObjectValue());
	}

	[Fact]
	public void SignEnumBoolAndIntPtrRules()
	{
		// Two's-complement bits are kept: a short -1 read as long is 65535.
		Assert.Equal(65535L, Variant.FromObject((short)-1, typeof(short)).ToObject(typeof(long)));
		// An enum is stored as its underlying integer.
		Assert.Equal(5U, Variant.FromObject(DayOfWeek.Friday, typeof(DayOfWeek)).GetUIntValue());
		Variant cell = default(Variant);
		cell.SetByteValue(2);
		// The expected true shows that a non-zero byte other than 1 still reads as true.
		Assert.Equal(true, cell.ToObject(typeof(bool)));
		// A negative IntPtr is sign-extended to all 64 bits.
		Assert.Equal(ulong.MaxValue, Variant.FromObject(new IntPtr(-1), typeof(IntPtr)).GetBits64());
	}
}
