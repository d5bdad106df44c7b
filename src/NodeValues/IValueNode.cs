using System;

namespace NodeValues;

/// <summary>
/// A boxed value whose type is known only at runtime.
/// </summary>
internal interface IValueNode
{
	object Value();

	/// <summary>Type of the held value.</summary>
	Type GetValueType();

	/// <summary>A copy of this node.</summary>
	IValueNode Copy();
}
