/*
 * Wraps a value in a BoxedValue node built for its value type and unwraps nodes back to their
 * value; Unbox returns other objects unchanged.
 */
using System;
using System.Diagnostics;

namespace l;

internal static class BoxingHelper
{
	public static NodeValues.IValueNode Box(object value, Type valueType)
	{
		Debug.Assert(valueType.IsValueType);
		Type type = typeof(z.BoxedValue<>).MakeGenericType(new Type[1] { valueType });
		return (NodeValues.IValueNode)Activator.CreateInstance(type, new object[1] { value });
	}

	public static object Unbox(object value)
	{
		if (value is NodeValues.IValueNode node)
		{
			return node.Value();
		}
		return value;
	}
}
