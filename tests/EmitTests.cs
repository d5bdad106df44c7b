/*
 * Tests the emitted helpers: type sizes, typed array stores through D9EDE197.ElementSetterFactory,
 * Dispatch and InvokePointer writing into a PointerWrapper's Union, and exception annotation that
 * marks once and rethrows.
 */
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
		// Pair is 8 bytes: Small at offset 0, three padding bytes, then Large aligned at offset 4.
		Assert.Equal(8, au.TypeSizeCache.SizeOf(typeof(Pair)));
	}

	[Fact]
	public void SetElementStoresIntoValueAndReferenceArrays()
	{
		int[] numbers = new int[2];
		string[] names = new string[2];
		Pair[] pairs = new Pair[1];
		DayOfWeek[] days = new DayOfWeek[1];
		D9EDE197.ElementSetterFactory.SetElement(numbers, 1, 5);
		D9EDE197.ElementSetterFactory.SetElement(names, 0, "first");
		D9EDE197.ElementSetterFactory.SetElement(pairs, 0, new Pair { Small = 1, Large = 3 });
		// DayOfWeek.Sunday is 0, so Sunday + 2 is Tuesday, as checked below.
		D9EDE197.ElementSetterFactory.SetElement(days, 0, DayOfWeek.Sunday + 2);
		Assert.Equal(new[] { 0, 5 }, numbers);
		Assert.Equal(new[] { "first", null }, names);
		Assert.Equal(3, pairs[0].Large);
		Assert.Equal(DayOfWeek.Tuesday, days[0]);
		// A string into int[] fails as a cast, while an int into string[] fails the array's
		// element type check, so the two cases raise different exceptions.
		Assert.Throws<InvalidCastException>(() => D9EDE197.ElementSetterFactory.SetElement(numbers, 0, "x"));
		Assert.Throws<ArrayTypeMismatchException>(() => D9EDE197.ElementSetterFactory.SetElement(names, 0, 1));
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
		// Passing the address of a pointer with type int* stores the pointer itself, so the cell
		// holds the address of seven, not 7.
		Assert.Equal((ulong)pointer, wrapper.Union.GetBits64());
	}

	[Fact]
	public void AnnotateMarksOnceAndRethrowsTheSameException()
	{
		Exception failure = new InvalidOperationException();
		Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => al.ExceptionContextHelper.Annotate(failure, "context")));
		Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => al.ExceptionContextHelper.Annotate(failure, "context")));
		// Both throws give back the same exception, yet Data holds a single entry, so a second
		// Annotate adds no further mark.
		Assert.Single(failure.Data);
		Exception unmarked = new InvalidOperationException();
		Assert.Same(unmarked, Assert.Throws<InvalidOperationException>(() => al.ExceptionContextHelper.Annotate(unmarked, null)));
		Assert.Empty(unmarked.Data);
	}
}
