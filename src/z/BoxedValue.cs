using System;

namespace z;

/// <summary>
/// Represents an <see cref="T:System.Object" /> where its actual type is unknown at runtime.
/// Useful when you want to dynamically call methods with a value type parameter.
/// </summary>
/// <typeparam name="T0">Type of the field stored in this box.</typeparam>
internal struct BoxedValue<T0> : NodeValues.IValueNode
{
	/// <summary>Field stored by this box.</summary>
	private T0 value;

	public BoxedValue(T0 obj)
	{
		value = obj;
	}

	public object Value()
	{
		return value;
	}

	public Type __n9aceadd9c668a7ed60ce19eb()
	{
		return typeof(T0);
	}

	public NodeValues.IValueNode __n30793c7efea144dd8a36d372()
	{
		return new BoxedValue<T0>(value);
	}
}
