/*
 * Holds one value of any runtime type in a fixed-size struct: numeric and pointer values share the
 * same eight bytes at offset 0, and anything else is an object reference at offset 8. FromObject
 * packs a value of a given Type into those fields and ToObject unpacks it as a given Type, so a
 * value should be read back with the Type it was written with. Each typed setter clears the other
 * side, so after a set a Variant carries either raw bits or an object.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
namespace Runtime.Members
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct Variant
	{
		[FieldOffset(0)]
		private ulong bits64;

		[FieldOffset(0)]
		private double doubleValue;

		[FieldOffset(0)]
		private uint uintValue;

		[FieldOffset(0)]
		private float floatValue;

		[FieldOffset(0)]
		private ushort ushortValue;

		[FieldOffset(0)]
		private byte byteValue;

		[FieldOffset(8)]
		private object objectValue;

		public static readonly Variant Empty = default(Variant);

		public ulong GetBits64()
		{
			return this.bits64;
		}

		public void SetBits64(ulong value)
		{
			this.bits64 = value;
			this.objectValue = null;
		}

		public uint GetUIntValue()
		{
			return this.uintValue;
		}

		public void SetUIntValue(uint value)
		{
			this.uintValue = value;
			this.objectValue = null;
		}

		public ushort GetUShortValue()
		{
			return this.ushortValue;
		}

		public void SetUShortValue(ushort value)
		{
			this.ushortValue = value;
			this.objectValue = null;
		}

		public byte GetByteValue()
		{
			return this.byteValue;
		}

		/// <summary>
		/// Writes only the byte at offset 0; the other seven bytes of bits64 keep their earlier
		/// contents.
		/// </summary>
		public void SetByteValue(byte value)
		{
			this.byteValue = value;
			this.objectValue = null;
		}

		public double GetDoubleValue()
		{
			return this.doubleValue;
		}

		public void SetDoubleValue(double value)
		{
			this.doubleValue = value;
			this.objectValue = null;
		}

		public float GetFloatValue()
		{
			return this.floatValue;
		}

		public void SetFloatValue(float value)
		{
			this.floatValue = value;
			this.objectValue = null;
		}

		public object GetObjectValue()
		{
			return this.objectValue;
		}

		public void SetObjectValue(object value)
		{
			this.objectValue = value;
			this.bits64 = 0UL;
		}

		public unsafe static Variant FromObject(object value, Type type)
		{
			Variant result;
			if (type.IsEnum)
			{
				// Enums are stored as their underlying integer, so an Int32-based enum ends up in
				// uintValue.
				Type underlyingType = Enum.GetUnderlyingType(type);
				result = Variant.FromObject(Convert.ChangeType(value, underlyingType), underlyingType);
			}
			else
			{
				Variant variant;
				switch (Type.GetTypeCode(type))
				{
				case TypeCode.Boolean:
					variant = default(Variant);
					// True becomes byte 1 and false byte 0; ToObject reads any nonzero byte back
					// as true.
					if (!(bool)value)
					{
						variant.byteValue = 0;
					}
					else
					{
						variant.byteValue = 1;
					}
					return variant;
				case TypeCode.Char:
					variant = default(Variant);
					variant.ushortValue = (char)value;
					return variant;
				case TypeCode.SByte:
					variant = default(Variant);
					variant.byteValue = (byte)((sbyte)value);
					return variant;
				case TypeCode.Byte:
					variant = default(Variant);
					variant.byteValue = (byte)value;
					return variant;
				case TypeCode.Int16:
					variant = default(Variant);
					// Signed values keep their bit pattern in the unsigned field of the same
					// width, so short -1 is stored as 0xFFFF and the higher bytes stay zero.
					variant.ushortValue = (ushort)((short)value);
					return variant;
				case TypeCode.UInt16:
					variant = default(Variant);
					variant.ushortValue = (ushort)value;
					return variant;
				case TypeCode.Int32:
					variant = default(Variant);
					variant.uintValue = (uint)((int)value);
					return variant;
				case TypeCode.UInt32:
					variant = default(Variant);
					variant.uintValue = (uint)value;
					return variant;
				case TypeCode.Int64:
					variant = default(Variant);
					variant.bits64 = (ulong)((long)value);
					return variant;
				case TypeCode.UInt64:
					variant = default(Variant);
					variant.bits64 = (ulong)value;
					return variant;
				case TypeCode.Single:
					variant = default(Variant);
					variant.floatValue = (float)value;
					return variant;
				case TypeCode.Double:
					variant = default(Variant);
					variant.doubleValue = (double)value;
					return variant;
				}
				if (value is Pointer)
				{
					variant = default(Variant);
					variant.bits64 = (ulong)((UIntPtr)Pointer.Unbox(value));
					result = variant;
				}
				else if (value is IntPtr)
				{
					variant = default(Variant);
					// Casting through long sign-extends, so a negative IntPtr fills all 64 bits.
					variant.bits64 = (ulong)((long)((IntPtr)value));
					result = variant;
				}
				else if (value is UIntPtr)
				{
					variant = default(Variant);
					variant.bits64 = (ulong)((UIntPtr)value);
					result = variant;
				}
				else if (type.IsValueType)
				{
					// Value types outside the cases above, such as decimal or other structs, go
					// through l.BoxingHelper.Box into the object field.
					variant = default(Variant);
					variant.objectValue = l.BoxingHelper.Box(value, type);
					result = variant;
				}
				else
				{
					variant = default(Variant);
					variant.objectValue = value;
					result = variant;
				}
			}
			return result;
		}

		public unsafe object ToObject(Type type)
		{
			if (type.IsEnum)
			{
				return Enum.ToObject(type, this.ToObject(Enum.GetUnderlyingType(type)));
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.Boolean:
				return this.byteValue > 0;
			case TypeCode.Char:
				return (char)this.ushortValue;
			case TypeCode.SByte:
				return (sbyte)this.byteValue;
			case TypeCode.Byte:
				return this.byteValue;
			case TypeCode.Int16:
				// Reverses the reinterpretation done in FromObject: 0xFFFF read as Int16 gives -1.
				return (short)this.ushortValue;
			case TypeCode.UInt16:
				return this.ushortValue;
			case TypeCode.Int32:
				return (int)this.uintValue;
			case TypeCode.UInt32:
				return this.uintValue;
			case TypeCode.Int64:
				return (long)this.bits64;
			case TypeCode.UInt64:
				return this.bits64;
			case TypeCode.Single:
				return this.floatValue;
			case TypeCode.Double:
				return this.doubleValue;
			}
			if (type.IsPointer)
			{
				return Pointer.Box((void*)((UIntPtr)this.bits64), type);
			}
			if (type == typeof(IntPtr))
			{
				// When Is64Bit is false, only the low four bytes are read, through uintValue cast
				// to int.
				return PlatformInfo.PlatformFlags.Is64Bit ? new IntPtr((long)this.bits64) : new IntPtr((int)this.uintValue);
			}
			if (type == typeof(UIntPtr))
			{
				return PlatformInfo.PlatformFlags.Is64Bit ? new UIntPtr(this.bits64) : new UIntPtr(this.uintValue);
			}
			// Types not handled above take their result from the object field through
			// l.BoxingHelper.Unbox.
			return l.BoxingHelper.Unbox(this.objectValue);
		}
	}
}
