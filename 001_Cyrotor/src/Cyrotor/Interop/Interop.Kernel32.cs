/*
 * Binds two kernel32 calls: LoadLibrary returns a module handle, which GetProcAddress takes to
 * find an exported function's address.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyrotor.Interop
{
	public static class Kernel32
	{
		internal const string Dll = "kernel32";

		[DllImport(Kernel32.Dll, EntryPoint = "LoadLibrary")]
		public static extern IntPtr LoadLibrary(string pathToDllFile);

		[DllImport(Kernel32.Dll, EntryPoint = "GetProcAddress")]
		public static extern IntPtr GetProcAddress(IntPtr module, string procName);
	}
}
