/*
 * Runs each library helper on sample inputs and prints the results: Variant round trips and bit
 * sharing, boxing of a runtime-typed value, the slot pool and its native blocks, type sizes,
 * dispatch into a PointerWrapper's Union, array element stores and exception annotation. The pool
 * section depends on call order, since Reserve sets the top that later SetSlot, GetSlot and
 * Allocate calls work under, and a lower Reserve frees what lies above it.
 */
using System;
using System.Runtime.InteropServices;
using NativePointers;
using Runtime.Members;

// Calls each job of the library on a few inputs and prints what comes back.
internal static class Program
{
	private unsafe static void Main()
	{
		// Variant cell: a value goes in as its type and comes back out.
		foreach (object value in new object[] { true, 'x', (short)-1, -5, ulong.MaxValue, 1.5f, 2.25, DayOfWeek.Friday, new IntPtr(-2), DateTime.UnixEpoch, "text" })
		{
			Type type = value.GetType();
			// The same runtime type is used to store and to read, so each value should print
			// unchanged; reading with a different type is shown next.
			Console.WriteLine($"Variant {type.Name}: {value} -> {Variant.FromObject(value, type).ToObject(type)}");
		}
		// Only the 16 bits 0xFFFF are kept, so reading them as long gives 65535 rather than -1.
		Console.WriteLine($"Variant short -1 read as long: {Variant.FromObject((short)-1, typeof(short)).ToObject(typeof(long))}");
		int number = 7;
		// number is a local, so its address stays fixed while the boxed int* travels through the
		// cell and back.
		object pointer = Variant.FromObject(System.Reflection.Pointer.Box(&number, typeof(int*)), typeof(int*)).ToObject(typeof(int*));
		Console.WriteLine($"Variant int* to 7 reads {*(int*)System.Reflection.Pointer.Unbox(pointer)}");
		Variant word = default(Variant);
		word.SetUIntValue(0x100);
		word.SetByteValue(1);
		// The expected result is 0x101: the byte write replaces only the low eight bits of 0x100
		// and leaves the rest.
		Console.WriteLine($"Variant word after SetUIntValue(0x100), SetByteValue(1): 0x{word.GetBits64():x}");

		// Boxing of a value type of unknown type.
		NodeValues.IValueNode node = l.BoxingHelper.Box(42, typeof(int));
		Console.WriteLine($"Box 42: value {node.Value()}, type {node.GetValueType().Name}, copy {node.Copy().Value()}, unboxed {l.BoxingHelper.Unbox(node)}, plain \"abc\" unboxed {l.BoxingHelper.Unbox("abc")}");

		// Unmanaged slot pool.
		Pooling.UnmanagedPool pool = new Pooling.UnmanagedPool();
		pool.Reserve(130);
		pool.SetSlot(130, Variant.FromObject(7, typeof(int)));
		pool.SetSlot(5, Variant.FromObject("five", typeof(string)));
		Console.WriteLine($"Pool slot 130: {pool.GetSlot(130).ToObject(typeof(int))}, slot 5: {pool.GetSlot(5).ToObject(typeof(string))}");
		// Slot 131 lies above the top, so the empty cell comes back.
		Console.WriteLine($"Pool slot 131 (above the top): {pool.GetSlot(131).ToObject(typeof(int))}");
		IntPtr memory = pool.Allocate(100, 16);
		Marshal.WriteInt32(memory, 99);
		Console.WriteLine($"Pool block with key 100 holds {Marshal.ReadInt32(memory)}");
		// Lowering the top to 10 frees blocks keyed above it, as PoolTests checks, so memory from
		// key 100 must not be touched after this.
		pool.Reserve(10);
		Console.WriteLine($"Pool after Reserve(10): slot 5 {pool.GetSlot(5).ToObject(typeof(string)) ?? "(empty)"}, slot 130 {pool.GetSlot(130).ToObject(typeof(int))}");
		pool.ReleaseAll();

		// Type sizes.
		Console.WriteLine($"SizeOf byte {au.TypeSizeCache.SizeOf(typeof(byte))}, long {au.TypeSizeCache.SizeOf(typeof(long))}, Guid {au.TypeSizeCache.SizeOf(typeof(Guid))}, DateTimeOffset {au.TypeSizeCache.SizeOf(typeof(DateTimeOffset))}");

		// Pointer / object dispatch into a wrapper's union cell.
		PointerWrapper wrapper = new PointerWrapper();
		ac.FieldAccessors.Dispatch(DayOfWeek.Monday, wrapper);
		Console.WriteLine($"Dispatch Monday: {wrapper.Union.ToObject(typeof(DayOfWeek))}");
		ac.FieldAccessors.Dispatch(l.BoxingHelper.Box(3.5, typeof(double)), wrapper);
		Console.WriteLine($"Dispatch boxed 3.5: {wrapper.Union.ToObject(typeof(double))}");
		ac.FieldAccessors.InvokePointer(&number, wrapper, typeof(int));
		Console.WriteLine($"InvokePointer int* to 7: {wrapper.Union.ToObject(typeof(int))}");

		// Array element setter.
		int[] numbers = new int[3];
		string[] names = new string[2];
		D9EDE197.ElementSetterFactory.SetElement(numbers, 1, 5);
		D9EDE197.ElementSetterFactory.SetElement(names, 0, "first");
		Console.WriteLine($"SetElement: numbers [{string.Join(", ", numbers)}], names [{string.Join(", ", names)}]");

		// Exception annotation: marked once and rethrown.
		InvalidOperationException failure = new InvalidOperationException("failed");
		// The second pass annotates the already marked exception, and the printed Data count stays
		// at one.
		for (int i = 0; i < 2; i++)
		{
			try
			{
				al.ExceptionContextHelper.Annotate(failure, "example");
			}
			catch (InvalidOperationException caught)
			{
				Console.WriteLine($"Annotate rethrew the same exception: {caught == failure}, marks in Data: {caught.Data.Count}");
			}
		}
	}
}
