/*
 * Tells whether the process is 64-bit by checking for eight-byte pointers.
 */
using System;

namespace PlatformInfo;

internal static class PlatformFlags
{
	public static readonly bool Is64Bit = IntPtr.Size == 8;
}
