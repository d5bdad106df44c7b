using System;

namespace NodeValues;

/// <summary>
/// A boxed value whose type is known only at runtime.
/// </summary>
internal interface IValueNode
{
	object Value();

	/// <summary>Type of the held value.</summary>
	Type __n9aceadd9c668a7ed60ce19eb();

	/// <summary>A copy of this node.</summary>
	IValueNode __n30793c7efea144dd8a36d372();
}
