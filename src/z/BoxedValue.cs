using System;

namespace z;

/// <summary>
/// Represents an <see cref="T:System.Object" /> where its actual type is unknown at runtime.
/// Useful when you want to dynamically call methods with a value type parameter.
/// </summary>
/// <typeparam name="T">Type of the field stored in this box.</typeparam>
internal struct BoxedValue<T> : NodeValues.IValueNode
{
	/// <summary>Field stored by this box.</summary>
	private T value;

	public BoxedValue(T value)
	{
		this.value = value;
	}

	public object Value()
	{
		return value;
	}

	public Type GetValueType()
	{
		return typeof(T);
	}

	public NodeValues.IValueNode Copy()
	{
		return new BoxedValue<T>(value);
	}
}
