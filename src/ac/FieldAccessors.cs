using NativePointers;
using Runtime.Members;
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace ac;

internal static partial class FieldAccessors
{
	private static Hashtable pinHandlers;

	private static Hashtable pointerActions;

	private static Hashtable objectActions;

	private static Hashtable unboxHandlers;

	private static Hashtable valueHandlers;

	private static FieldInfo unionField;

	static FieldAccessors()
	{
		pinHandlers = new Hashtable();
		pointerActions = new Hashtable();
		objectActions = new Hashtable();
		unboxHandlers = new Hashtable();
		valueHandlers = new Hashtable();
		unionField = typeof(PointerWrapper).GetFields()[0];
	}

	public unsafe static void InvokePointer(void* pointer, PointerWrapper wrapper, Type type)
	{
		object action = pointerActions[type];
		if (action == null)
		{
			Hashtable syncRoot = pointerActions;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				action = pointerActions[type];
				if (action == null)
				{
					action = CreatePointerAction(type);
					pointerActions[type] = action;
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
		((PointerAction)action)(pointer, wrapper);
	}

	/// <summary>
	/// Takes a <see cref="T:System.Object" /> and performs appropriate action.
	/// </summary>
	public static void Dispatch(object value, PointerWrapper wrapper)
	{
		Dispatch(value, wrapper, value.GetType());
		if (value is NodeValues.IValueNode node)
		{
			StoreNodeValue(wrapper, node.GetValueType());
		}
	}

	/// <summary>
	/// Takes a <see cref="T:System.Object" /> and performs appropriate action.
	/// </summary>
	/// <param name="type">Runtime type of the object.</param>
	public static void Dispatch(object value, PointerWrapper wrapper, Type type)
	{
		object action = objectActions[type];
		if (action == null)
		{
			Hashtable syncRoot = objectActions;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				action = objectActions[type];
				if (action == null)
				{
					action = CreateObjectAction(type);
					objectActions[type] = action;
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
		((ObjectAction)action)(value, wrapper);
	}

	/// <summary>
	/// Builds the action that reads the <paramref name="type" /> value a pointer points at and
	/// stores it into the wrapper's union cell. A pointer type is read as a native integer.
	/// </summary>
	private unsafe static PointerAction CreatePointerAction(Type type)
	{
		Type readType = type.IsPointer ? typeof(IntPtr) : type;
		DynamicMethod method = new DynamicMethod("ReadPointer", typeof(object), new Type[1] { typeof(IntPtr) }, ModuleSupport.ModuleFactory.DynamicModule, true);
		ILGenerator iLGenerator = method.GetILGenerator();
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldobj, readType);
		iLGenerator.Emit(OpCodes.Box, readType);
		iLGenerator.Emit(OpCodes.Ret);
		Func<IntPtr, object> read = (Func<IntPtr, object>)method.CreateDelegate(typeof(Func<IntPtr, object>));
		return (pointer, wrapper) => Dispatch(read((IntPtr)pointer), wrapper, type);
	}

	/// <summary>
	/// Builds the action that stores a value as <paramref name="type" /> into the wrapper's union cell.
	/// </summary>
	private static ObjectAction CreateObjectAction(Type type)
	{
		return (value, wrapper) => unionField.SetValue(wrapper, Variant.FromObject(value, type));
	}

	/// <summary>
	/// Leaves the union cell, which holds a boxed value node, holding the node's own value as
	/// <paramref name="type" />.
	/// </summary>
	private static void StoreNodeValue(PointerWrapper wrapper, Type type)
	{
		object node = l.BoxingHelper.Unbox(((Variant)unionField.GetValue(wrapper)).GetObjectValue());
		Dispatch(l.BoxingHelper.Unbox(node), wrapper, type);
	}

	private delegate void ObjectHandler(object p0, PointerWrapper p1);

	private delegate void PairHandler(PointerWrapper p0, PointerWrapper p1);

	private delegate void ObjectAction(object value, PointerWrapper wrapper);

	private delegate void ValueAction(PointerWrapper p0);

	private unsafe delegate void PointerAction(void* pointer, PointerWrapper wrapper);
}
