/*
 * Binds the shell32 SHGetFolderPath call and the CSIDL numbers that name special folders. A caller
 * passes a folder number, optionally ORed with a flag from the upper byte, plus an SHGFP_TYPE
 * value as dwFlags, and reads the path back from the StringBuilder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Cyrotor.Interop
{
	public static class Shell32
	{
		internal const string Dll = "shell32";

		public const int CSIDL_DESKTOP = 0;

		public const int CSIDL_INTERNET = 1;

		public const int CSIDL_PROGRAMS = 2;

		public const int CSIDL_CONTROLS = 3;

		public const int CSIDL_PRINTERS = 4;

		public const int CSIDL_PERSONAL = 5;

		public const int CSIDL_FAVORITES = 6;

		public const int CSIDL_STARTUP = 7;

		public const int CSIDL_RECENT = 8;

		public const int CSIDL_SENDTO = 9;

		public const int CSIDL_BITBUCKET = 10;

		public const int CSIDL_STARTMENU = 11;

		/// <summary>
		/// Shares value 5 with CSIDL_PERSONAL, so both name the same folder.
		/// </summary>
		public const int CSIDL_MYDOCUMENTS = 5;

		public const int CSIDL_MYMUSIC = 13;

		public const int CSIDL_MYVIDEO = 14;

		public const int CSIDL_DESKTOPDIRECTORY = 16;

		public const int CSIDL_DRIVES = 17;

		public const int CSIDL_NETWORK = 18;

		public const int CSIDL_NETHOOD = 19;

		public const int CSIDL_FONTS = 20;

		public const int CSIDL_TEMPLATES = 21;

		public const int CSIDL_COMMON_STARTMENU = 22;

		public const int CSIDL_COMMON_PROGRAMS = 23;

		public const int CSIDL_COMMON_STARTUP = 24;

		public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;

		public const int CSIDL_APPDATA = 26;

		public const int CSIDL_PRINTHOOD = 27;

		public const int CSIDL_LOCAL_APPDATA = 28;

		public const int CSIDL_ALTSTARTUP = 29;

		public const int CSIDL_COMMON_ALTSTARTUP = 30;

		public const int CSIDL_COMMON_FAVORITES = 31;

		public const int CSIDL_INTERNET_CACHE = 32;

		public const int CSIDL_COOKIES = 33;

		public const int CSIDL_HISTORY = 34;

		public const int CSIDL_COMMON_APPDATA = 35;

		public const int CSIDL_WINDOWS = 36;

		public const int CSIDL_SYSTEM = 37;

		public const int CSIDL_PROGRAM_FILES = 38;

		public const int CSIDL_MYPICTURES = 39;

		public const int CSIDL_PROGRAM_FILES_COMMON = 43;

		public const int CSIDL_COMMON_TEMPLATES = 45;

		public const int CSIDL_COMMON_DOCUMENTS = 46;

		public const int CSIDL_COMMON_ADMINTOOLS = 47;

		public const int CSIDL_ADMINTOOLS = 48;

		public const int CSIDL_CONNECTIONS = 49;

		public const int CSIDL_COMMON_MUSIC = 53;

		public const int CSIDL_COMMON_PICTURES = 54;

		public const int CSIDL_COMMON_VIDEO = 55;

		/// <summary>
		/// Flag values sit in bits 8 to 15, above every folder number here (all below 256), so one
		/// int can carry both; for example CSIDL_APPDATA | CSIDL_FLAG_CREATE is 26 | 32768 = 32794.
		/// </summary>
		public const int CSIDL_FLAG_PER_USER_INIT = 2048;

		public const int CSIDL_FLAG_NO_ALIAS = 4096;

		public const int CSIDL_FLAG_DONT_UNEXPAND = 8192;

		public const int CSIDL_FLAG_DONT_VERIFY = 16384;

		public const int CSIDL_FLAG_CREATE = 32768;

		/// <summary>
		/// Equals 0xFF00 and covers every flag above; 32794 &amp; 65280 gives 32768, the flag part,
		/// while 32794 &amp; 255 gives 26, the folder.
		/// </summary>
		public const int CSIDL_FLAG_MASK = 65280;

		/// <summary>
		/// Returns an int status code instead of throwing; the path is written into stringBuilder,
		/// which needs room for up to MAX_PATH (260) characters.
		/// </summary>
		[DllImport(Shell32.Dll, EntryPoint = "SHGetFolderPath")]
		public static extern int SHGetFolderPath(IntPtr hwnd, int csidl, IntPtr handle, uint dwFlags, [Out] StringBuilder stringBuilder);

		/// <summary>
		/// Passed as dwFlags: 0 asks for the folder's current path, 1 for its default path.
		/// </summary>
		public enum SHGFP_TYPE
		{
			SHGFP_TYPE_CURRENT,
			SHGFP_TYPE_DEFAULT = 1
		}
	}
}
