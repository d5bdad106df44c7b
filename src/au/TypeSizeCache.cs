using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;

namespace au;

/// <summary>
/// Utilities.
/// </summary>
internal class TypeSizeCache
{
	private static Hashtable sizes;

	static TypeSizeCache()
	{
		sizes = new Hashtable();
	}

	public static int SizeOf(Type t)
	{
		object obj = sizes[t];
		if (obj == null)
		{
			Hashtable syncRoot = sizes;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				obj = sizes[t];
				if (obj == null)
				{
					obj = ComputeSize(t);
					sizes[t] = obj;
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
		return (int)obj;
	}

	/// <summary>
	/// Returns the size of a certain type.
	/// </summary>
	/// <param name="type">Type to determine size of.</param>
	/// <returns>Size of <paramref name="type" />.</returns>
	private static int ComputeSize(Type type)
	{
		string text = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("X0lMSU9fX19zaXplb2Y="));
		Type returnType = typeof(int);
		System.Type[] typeArray = global::System.Type.EmptyTypes;
		System.Reflection.Module m = ModuleSupport.ModuleFactory.DynamicModule;
		DynamicMethod dynamicMethod = new DynamicMethod(text, returnType, typeArray, m, true);
		ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
		iLGenerator.Emit(OpCodes.Sizeof, type);
		iLGenerator.Emit(OpCodes.Ret);
		return (int)dynamicMethod.Invoke(null, null);
	}
}
