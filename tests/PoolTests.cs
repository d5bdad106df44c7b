/*
 * Exercises UnmanagedPool: slots up to the reserved top keep Variant values, slots above it read
 * back empty, lowering and raising the top clears some slots, and a lower Reserve frees native
 * blocks keyed above the new top while ReleaseAll frees all of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pooling;
using Runtime.Members;
using Xunit;

public class PoolTests
{
	private static Variant Int(int value) => Variant.FromObject(value, typeof(int));

	private static Variant Text(string value) => Variant.FromObject(value, typeof(string));

	[Fact]
	public void SlotsUpToTheTopHoldTheirValuesAcrossPages()
	{
		UnmanagedPool pool = new UnmanagedPool();
		pool.Reserve(130);
		pool.SetSlot(3, Int(3));
		pool.SetSlot(130, Text("top"));
		// Slot 131 is one past the top of 130; the assertion below expects its read to come back
		// with all bits zero.
		pool.SetSlot(131, Int(9));
		Assert.Equal(3, pool.GetSlot(3).ToObject(typeof(int)));
		Assert.Equal("top", pool.GetSlot(130).ToObject(typeof(string)));
		Assert.Equal(0UL, pool.GetSlot(131).GetBits64());
	}

	[Fact]
	public void ShrinkKeepsOneSparePageAndClearsObjectsAboveTheTop()
	{
		UnmanagedPool pool = new UnmanagedPool();
		pool.Reserve(200);
		pool.SetSlot(150, Int(150));
		pool.SetSlot(200, Int(200));
		pool.SetSlot(71, Text("a"));
		pool.SetSlot(72, Int(72));
		pool.SetSlot(73, Text("b"));
		pool.Reserve(70);
		// After shrinking to 70 and growing back, slot 150 still holds its value while slot 200
		// reads 0.
		pool.Reserve(200);
		Assert.Equal(150, pool.GetSlot(150).ToObject(typeof(int)));
		Assert.Equal(0, pool.GetSlot(200).ToObject(typeof(int)));
		// Clearing stops at the first slot with no object.
		Assert.Null(pool.GetSlot(71).GetObjectValue());
		Assert.Equal(72, pool.GetSlot(72).ToObject(typeof(int)));
		Assert.Equal("b", pool.GetSlot(73).ToObject(typeof(string)));
	}

	private static List<uint> LiveKeys(UnmanagedPool pool)
	{
		List<uint> keys = new List<uint>();
		// Walks the pool's private linked list of blocks by reflection, counting a block only
		// while its Handle is non-zero.
		object block = typeof(UnmanagedPool).GetField("head", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool);
		while (block != null)
		{
			if ((IntPtr)block.GetType().GetField("Handle").GetValue(block) != IntPtr.Zero)
			{
				keys.Add((uint)block.GetType().GetField("Key").GetValue(block));
			}
			block = block.GetType().GetField("Next").GetValue(block);
		}
		return keys;
	}

	[Fact]
	public void ReserveFreesBlocksAboveTheNewTopAndReleaseAllFreesTheRest()
	{
		UnmanagedPool pool = new UnmanagedPool();
		pool.Reserve(10);
		Assert.NotEqual(IntPtr.Zero, pool.Allocate(2, 16));
		pool.Allocate(8, 16);
		// Top 5 lies below key 8 but above key 2, so only the block keyed 2 stays live.
		pool.Reserve(5);
		Assert.Equal(new uint[] { 2 }, LiveKeys(pool));
		pool.ReleaseAll();
		Assert.Empty(LiveKeys(pool));
	}
}
