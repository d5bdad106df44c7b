using System.Reflection;

namespace ModuleSupport;

internal static class ModuleFactory
{
	/// <summary>
	/// Module the emitted dynamic methods belong to: this assembly's own.
	/// </summary>
	public static readonly Module DynamicModule = typeof(ModuleFactory).Module;
}
