/*
 * Rethrows exceptions, first prefixing context text into a stored name field the first time an
 * exception passes through, using a delegate emitted once when the class is first used. The static
 * constructor tries the prefixing builder first and falls back to a simpler emitted method. If
 * both builders fail, no delegate is kept. Annotate marks each exception in its Data dictionary so
 * the emitted code can tell a first pass from a repeat.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace al;

/// <summary>
/// Wraps exceptions with user-friendly error messages.
/// </summary>
internal class ExceptionContextHelper
{
	private delegate void ContextAction(Exception exception, string context, bool alreadyAnnotated);

	/// <summary>
	/// Holds whichever emitted method was built. It stays null when both builders fail, and
	/// Annotate then just throws.
	/// </summary>
	private static ContextAction contextAction;

	/// <summary>
	/// Private key for Exception.Data, so only this class can set or recognise the
	/// already-annotated flag.
	/// </summary>
	private static readonly object marker = new object();

	static ExceptionContextHelper()
	{
		if (!TryCreateContextAction(typeof(Exception)))
		{
			TryCreateRethrowAction(typeof(Exception));
		}
	}

	/// <summary>
	/// Looks up two methods by encoded names and emits a body that calls the first on the exception
	/// and hands its result to the second, then returns without throwing. Any failure in lookup or
	/// emission returns false.
	/// </summary>
	private static bool TryCreateRethrowAction(Type exceptionType)
	{
		try
		{
			MethodInfo methodInfo = exceptionType.GetMethod(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("VG9TdHJpbmc=")));
			MethodInfo methodInfo2 = exceptionType.GetMethod(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("UHJlc2VydmVTdGFja1RyYWNl")));
			string name = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("RXJyb3JJbnRlcm5hbFJhaXNlIzM2NDk4ZGY0"));
			DynamicMethod dynamicMethod = new DynamicMethod(name, typeof(void), new Type[3] { typeof(Exception), typeof(string), typeof(bool) });
			ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Call, methodInfo);
			iLGenerator.Emit(OpCodes.Call, methodInfo2);
			iLGenerator.Emit(OpCodes.Ret);
			contextAction = (ContextAction)dynamicMethod.CreateDelegate(typeof(ContextAction));
		}
		catch
		{
			return false;
		}
		return true;
	}

	private static bool TryCreateContextAction(Type exceptionType)
	{
		try
		{
			// Gets a message piece by reflectively invoking a non-public static member of
			// Environment with an encoded argument; it becomes part of the constant text below.
			string text = (string)typeof(global::System.Environment).InvokeMember(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("TmV3TGluZQ==")), BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Static, null, null, new object[1] { System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("JykgaW52b2tlZC4=")) });
			MethodInfo method = exceptionType.GetMethod(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("UHJlc2VydmVTdGFja1RyYWNl")), BindingFlags.NonPublic | BindingFlags.Instance);
			FieldInfo field = exceptionType.GetField(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("X2NsYXNzTmFtZQ==")), BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo getGetMethod = exceptionType.GetProperty(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("Q2xhc3NOYW1l")), BindingFlags.Public | BindingFlags.Instance).GetGetMethod();
			MethodInfo method2 = typeof(string).GetMethod(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("Q29uY2F0")), new System.Type[3] { typeof(string), typeof(object), typeof(object) });
			string name = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("RXJyb3JJbnRlcm5hbFJhaXNlIzNiNWNjOTQw"));
			DynamicMethod dynamicMethod = new DynamicMethod(name, typeof(void), new Type[3] { typeof(Exception), typeof(string), typeof(bool) }, true);
			ILGenerator iLGenerator = dynamicMethod.GetILGenerator();
			Label rethrowLabel = iLGenerator.DefineLabel();
			Label storedNameLabel = iLGenerator.DefineLabel();
			Label nameReadyLabel = iLGenerator.DefineLabel();
			// Reads the name field, or the public property getter when the field is null, then
			// calls the looked-up method on the exception and stores into the field.
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Dup);
			iLGenerator.Emit(OpCodes.Dup);
			iLGenerator.Emit(OpCodes.Ldfld, field);
			iLGenerator.Emit(OpCodes.Brtrue, storedNameLabel);
			iLGenerator.Emit(OpCodes.Callvirt, getGetMethod);
			iLGenerator.Emit(OpCodes.Br, nameReadyLabel);
			iLGenerator.MarkLabel(storedNameLabel);
			iLGenerator.Emit(OpCodes.Ldfld, field);
			iLGenerator.MarkLabel(nameReadyLabel);
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Call, method);
			iLGenerator.Emit(OpCodes.Stfld, field);
			// A null context or a repeat annotation jumps to the plain rethrow, so the prefix is
			// added at most once per exception.
			iLGenerator.Emit(OpCodes.Ldarg_1);
			iLGenerator.Emit(OpCodes.Brfalse, rethrowLabel);
			iLGenerator.Emit(OpCodes.Ldarg_2);
			iLGenerator.Emit(OpCodes.Brtrue, rethrowLabel);
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Dup);
			string[] parts = new string[6]
			{
				System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("YnVudGggQDg1Y2UxZGEx")),
				global::System.Environment.NewLine,
				System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("JyB3YXMgaW52b2tlZC4=")),
				text,
				System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String("Jy4gUGxlYXNlIG1ha2UgYSBiZXR0ZXIgc3RhY2sgd2l0aCBhIG1hdGNoaW5nIG9wZXJhdGlvbiBmb3IgY2FsbGluZyAiQF9yZXNvbHZlX3R5cGVfdGFnIi4gU3RhY2s6")),
				global::System.Environment.NewLine
			};
			// The field becomes the constant text, then the context, then its previous value,
			// joined by string.Concat, and the exception is thrown.
			iLGenerator.Emit(OpCodes.Ldstr, string.Concat(parts));
			iLGenerator.Emit(OpCodes.Ldarg_1);
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Ldfld, field);
			iLGenerator.Emit(OpCodes.Call, method2);
			iLGenerator.Emit(OpCodes.Stfld, field);
			iLGenerator.Emit(OpCodes.Throw);
			iLGenerator.MarkLabel(rethrowLabel);
			iLGenerator.Emit(OpCodes.Ldarg_0);
			iLGenerator.Emit(OpCodes.Throw);
			contextAction = (ContextAction)dynamicMethod.CreateDelegate(typeof(ContextAction));
		}
		catch (global::System.Exception ex)
		{
			// The failure is printed and reported as false so that the static constructor tries
			// the fallback.
			Console.WriteLine(ex);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Never returns normally. For example, the first call on an exception sets the marker and
	/// passes false, so the context is prefixed; a second call passes true and the exception is
	/// rethrown unchanged.
	/// </summary>
	public static void Annotate(Exception exception, string context)
	{
		if (context == null)
		{
			throw exception;
		}
		bool alreadyAnnotated = exception.Data.Contains(marker);
		if (!alreadyAnnotated)
		{
			exception.Data[marker] = marker;
		}
		if (contextAction != null)
		{
			contextAction(exception, context, alreadyAnnotated);
		}
		throw exception;
	}
}
