using System;
using System.Collections;
using System.Reflection.Emit;
using System.Text;
using System.Threading;

namespace D9EDE197;

/// <summary>
/// Utility functions for manipulating arrays.
/// </summary>
internal class ElementSetterFactory
{
	private static Hashtable setters = new Hashtable();

	private delegate void ArraySetter(Array array, int index, object value);

	/// <summary>
	/// Stores a value into an element of an array, through one setter cached per element type.
	/// </summary>
	public static void SetElement(Array array, int index, object value)
	{
		Type elementType = array.GetType().GetElementType();
		object setter = setters[elementType];
		if (setter == null)
		{
			Hashtable syncRoot = setters;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				setter = setters[elementType];
				if (setter == null)
				{
					setter = CreateSetter(elementType, elementType);
					setters[elementType] = setter;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncRoot);
				}
			}
		}
		((ArraySetter)setter)(array, index, value);
	}

	/// <summary>
	/// Builds a method that stores a value into an element of an array.
	/// </summary>
	/// <param name="valueType">Type the stored value is unboxed to.</param>
	/// <param name="elementType">Element type of the array.</param>
	private static ArraySetter CreateSetter(Type valueType, Type elementType)
	{
		string name = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("QXJyYXkhMWVlNWQyNTI="));
		DynamicMethod method = new DynamicMethod(name, typeof(void), new Type[3] { typeof(Array), typeof(int), typeof(object) }, ModuleSupport.ModuleFactory.DynamicModule, true);
		ILGenerator iLGenerator = method.GetILGenerator();
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		iLGenerator.Emit(OpCodes.Ldarg_2);
		if (elementType.IsValueType)
		{
			iLGenerator.Emit(OpCodes.Unbox_Any, valueType);
		}
		iLGenerator.Emit(OpCodes.Stelem, elementType);
		iLGenerator.Emit(OpCodes.Ret);
		return (ArraySetter)method.CreateDelegate(typeof(ArraySetter));
	}
}
