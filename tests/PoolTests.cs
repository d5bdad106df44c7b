using System;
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
		pool.Reserve(200);
		Assert.Equal(150, pool.GetSlot(150).ToObject(typeof(int)));
		Assert.Equal(0, pool.GetSlot(200).ToObject(typeof(int)));
		// Clearing stops at the first slot with no object.
		Assert.Null(pool.GetSlot(71).GetObjectValue());
		Assert.Equal(72, pool.GetSlot(72).ToObject(typeof(int)));
		Assert.Equal("b", pool.GetSlot(73).ToObject(typeof(string)));
	}
}
