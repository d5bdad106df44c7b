/*
 * Returns the byte size that the IL sizeof instruction gives for a type, emitting and running a
 * tiny dynamic method on the first request per type and caching the boxed result.
 */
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

	public static int SizeOf(Type type)
	{
		object size = sizes[type];
		// Reads skip the lock; a miss locks and checks again, so only one thread computes and
		// stores each type's size.
		if (size == null)
		{
			Hashtable syncRoot = sizes;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(syncRoot, ref lockTaken);
				size = sizes[type];
				if (size == null)
				{
					size = ComputeSize(type);
					sizes[type] = size;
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
		return (int)size;
	}

	/// <summary>
	/// Returns the size of a certain type.
	/// </summary>
	/// <param name="type">Type to determine size of.</param>
	/// <returns>Size of <paramref name="type" />.</returns>
	private static int ComputeSize(Type type)
	{
		string name = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("X0lMSU9fX19zaXplb2Y="));
		DynamicMethod dynamicMethod = new DynamicMethod(name, typeof(int), Type.EmptyTypes, ModuleSupport.ModuleFactory.DynamicModule, true);
		ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
		// For reference types, sizeof yields the size of a reference, not of the object.
		iLGenerator.Emit(OpCodes.Sizeof, type);
		iLGenerator.Emit(OpCodes.Ret);
		return (int)dynamicMethod.Invoke(null, null);
	}
}
