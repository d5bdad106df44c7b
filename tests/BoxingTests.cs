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
		Assert.Equal(typeof(DateTime), node.__n9aceadd9c668a7ed60ce19eb());
		Assert.Equal(DateTime.UnixEpoch, node.__n30793c7efea144dd8a36d372().Value());
		Assert.Equal(DateTime.UnixEpoch, l.BoxingHelper.Unbox(node));
		Assert.Equal("plain", l.BoxingHelper.Unbox("plain"));
	}
}
