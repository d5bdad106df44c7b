using System;
using NativePointers;
using Xunit;

public class EmitTests
{
	private struct Pair
	{
		public byte Small;
		public int Large;
	}

	[Fact]
	public void SizeOfGivesPrimitiveAndStructSizes()
	{
		Assert.Equal(8, au.TypeSizeCache.SizeOf(typeof(long)));
		Assert.Equal(8, au.TypeSizeCache.SizeOf(typeof(Pair)));
	}

	[Fact]
	public unsafe void DispatchAndInvokePointerFillTheUnionCell()
	{
		PointerWrapper wrapper = new PointerWrapper();
		ac.FieldAccessors.Dispatch(DayOfWeek.Monday, wrapper);
		Assert.Equal(DayOfWeek.Monday, wrapper.Union.ToObject(typeof(DayOfWeek)));
		ac.FieldAccessors.Dispatch("text", wrapper);
		Assert.Equal("text", wrapper.Union.ToObject(typeof(string)));
		ac.FieldAccessors.Dispatch(l.BoxingHelper.Box(new Pair { Large = 4 }, typeof(Pair)), wrapper);
		Assert.Equal(4, ((Pair)wrapper.Union.ToObject(typeof(Pair))).Large);
		int seven = 7;
		ac.FieldAccessors.InvokePointer(&seven, wrapper, typeof(int));
		Assert.Equal(7, wrapper.Union.ToObject(typeof(int)));
		int* pointer = &seven;
		ac.FieldAccessors.InvokePointer(&pointer, wrapper, typeof(int*));
		Assert.Equal((ulong)pointer, wrapper.Union.GetBits64());
	}
}
