/*
 * Checks that a boxed DateTime keeps its value and type through Value, GetValueType, Copy and
 * Unbox, and that Unbox passes a plain string through.
 */
using System;
using NodeValues;
using Xunit;

public class BoxingTests
{
	[Fact]
	public void BoxGivesValueTypeAndCopyAndUnboxGivesValue()
	{
		IValueNode node = l.BoxingHelper.Box(DateTime.UnixEpoch, typeof(DateTime));
		Assert.Equal(DateTime.UnixEpoch, node.Value());
		Assert.Equal(typeof(DateTime), node.GetValueType());
		Assert.Equal(DateTime.UnixEpoch, node.Copy().Value());
		Assert.Equal(DateTime.UnixEpoch, l.BoxingHelper.Unbox(node));
		Assert.Equal("plain", l.BoxingHelper.Unbox("plain"));
	}
}
