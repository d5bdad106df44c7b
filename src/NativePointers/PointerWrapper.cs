using Runtime.Members;

namespace NativePointers;

internal class PointerWrapper
{
	/// <summary>Union cell; the first public field, which ac.FieldAccessors stores into.</summary>
	public Variant Union;
}
