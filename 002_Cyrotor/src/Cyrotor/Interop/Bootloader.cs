/*
 * Prepares the machine before the framework boot sequence runs. Start fixes the zip library's code
 * page, checks that an OpenGL Core device meets the minimum version, and checks that FreeType can
 * be loaded. Only then does it hand over to the base Start coroutine. Either check can show a
 * Windows message box and ask the game to quit. AdjustWindowRect is a separate framework hook that
 * reshapes a window sized to the full screen resolution through User32 calls.
 */
namespace Cyrotor.Interop {
	using Debug = UnityEngine.Debug;
	using System;
	using Cyrotor.Unity;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Video;
	using UnityEngine;

	public class Bootloader : Cyrotor.Unity.Framework.Bootloader {
		public static readonly string MacOSMonoDevelopPackage = "MonoFramework-MDK-4.8.0.macos10.xamarin.universal.pkg";
		public static readonly string OsXMinVersion = "not defined yet";
		public static readonly string OpenGLRegex = @"OpenGL\s+(\d+)\.(\d+)(\.\d+)?";
		/// <summary>
		/// Never assigned, so it stays 0 and the minimum version checked is 4.0.
		/// </summary>
		public static readonly int OpenGLMinorMin;
		public static readonly int OpenGLMajorMin = 4;

		public Bootloader() { }

		protected void Awake() {
			QualitySettings.vSyncCount = 1;
		}

		/// <summary>
		/// Returns true only when it has moved and resized the window itself; width and height are
		/// in-out and can be rewritten even when it returns false.
		/// </summary>
		protected override bool AdjustWindowRect(ref int width, ref int height) {
			// Only a size that exactly matches the current screen resolution is handled, such as
			// 1920x1080 on a 1920x1080 display; any other size is left untouched.
			if (width != Screen.currentResolution.width) {
				return false;
			}

			if (height != Screen.currentResolution.height) {
				return false;
			}

			string italianString = System.Environment.CommandLine.ToLowerInvariant();
			if (italianString.Contains("-popupwindow")) {
				return false;
			}

			User32.RECT rect = new User32.RECT();
			rect.left = 0;
			rect.top = 0;
			rect.right = width;
			rect.bottom = height;

			// A second copy of the same rectangle, left alone by the work-area call below so
			// AdjustWindowRect can grow it separately.
			User32.RECT rectAdjusted = new User32.RECT();
			rectAdjusted.left = 0;
			rectAdjusted.top = 0;
			rectAdjusted.right = width;
			rectAdjusted.bottom = height;

			// The window is found by a title equal to the application name; if none is found,
			// nothing changes and false is returned.
			IntPtr hWnd = User32.FindWindow(null, Unity.Framework.Application.Name);
			if (hWnd != IntPtr.Zero) {
				User32.WindowStyles dwStyle = 0;
				dwStyle |= User32.WindowStyles.WS_CAPTION;
				dwStyle |= User32.WindowStyles.WS_MAXIMIZEBOX;
				dwStyle |= User32.WindowStyles.WS_THICKFRAME;
				dwStyle |= User32.WindowStyles.WS_MINIMIZEBOX;
				dwStyle |= User32.WindowStyles.WS_BORDER;
				dwStyle |= User32.WindowStyles.WS_SYSMENU;

				// When a work area is obtained, the window takes exactly that area: its size
				// becomes the work-area size, its position the work-area origin, and it gets the
				// caption-and-frame style and is placed topmost.
				if (VideoManager.GetWorkAreaFromWindow(hWnd, ref rect)) {
					width = rect.right - rect.left;
					height = rect.bottom - rect.top;

					User32.SetWindowLongPtr(hWnd, User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);

					int x = rect.left;
					int y = rect.top;

					User32.SetWindowPos(
							hWnd,
							User32.HWND_TOPMOST,
							x,
							y,
							width,
							height,
							User32.SetWindowPosFlags.SWP_SHOWWINDOW);
					User32.SetWindowLongPtr(hWnd, User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);
					User32.SetWindowLongPtr(hWnd, User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);

					return true;
				}

				// The AdjustWindowRect function doesn't accommodate for the menu bar, so you will have to figure
				// that information out yourself.
				if (User32.AdjustWindowRect(ref rectAdjusted, dwStyle, false)) {
					// Shrinks the size by the frame thickness so the framed window fits: if a
					// 1920-wide area grows to 1936 with borders, width becomes 1920 - (1936 -
					// 1920) = 1904.
					width = width - ((rectAdjusted.right - rectAdjusted.left) - width);
					height = height - ((rectAdjusted.bottom - rectAdjusted.top) - height);

					Diagnostics.Log("[Bootloader] Adjusting window size to " + width.ToString() + "x" + height.ToString() + ".");
				}
			}

			// Also reached after the shrink above, so the caller gets the reduced size together
			// with false.
			return false;
		}

		protected override System.Collections.IEnumerator Start() {
			int defaultCodePage = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage;
			UnityEngine.Debug.Log(string.Format("Default codepage number is {0}.", defaultCodePage));
			// When the thread reports OEM code page 1, SharpZipLib's string code page is forced to
			// 850.
			if (defaultCodePage == 1) {
				UnityEngine.Debug.LogWarning(
						string.Format(
								"Default codepage number was {0} for current thread, zip constant changed to 850.",
								defaultCodePage));
				ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = 850;
			}

			// Both checks run before the base boot coroutine starts, so a failing machine is
			// reported before the framework loads anything.
			this.CheckOpenGLVersion();
			this.CheckFreetypeLibrary();
			yield return this.StartCoroutine(base.Start());
		}

		private void CheckFreetypeLibrary() {
			UnityEngine.Debug.Log("Bootload CheckFreetypeLibrary");
			// Creating and at once releasing a FreeType library instance shows the native library
			// can be loaded and called; only a thrown exception counts as failure.
			try {
				IntPtr library;
				FreeType.FT_Init_FreeType(out library);
				FreeType.FT_Done_FreeType(library);
			} catch (Exception ex) {
				UnityEngine.Debug.Log(ex.Message);
				if (ex.InnerException != null) {
					UnityEngine.Debug.Log(ex.InnerException.Message);
				}

				string errorMessage =
						"Endless Space 2 has detected an issue related to freetype.dll. The game will not be able to start correctly. Please click \"OK\" to be taken to a forum thread showing how you can fix it.";
				uint messageBoxType = 0x00001010;

				var result = User32.MessageBox(0, errorMessage, Unity.Framework.Application.Name, messageBoxType);
				// The help page opens only when the message box returns 1; the game quits either
				// way.
				if (result == 1)
					System.Diagnostics.Process.Start(
							"https://forums.example/tech-support/threads/common-issues-guides-and-solutions");

				UnityEngine.Application.Quit();
			}
		}

		private void CheckOpenGLVersion() {
			// Other graphics back ends skip the check entirely.
			if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore) {
				string graphicDeviceVersion = SystemInfo.graphicsDeviceVersion;
				UnityEngine.Debug.LogFormat("Checking OpenGL version : GraphicDeviceVersion [{0}]", graphicDeviceVersion);
				var regex = new System.Text.RegularExpressions.Regex(OpenGLRegex);
				// Starts as true, so a failed match, a parse failure or an exception all let the
				// user continue.
				bool version_fit = true;
				int major = 0;
				int minor = 0;
				try {
					var match = regex.Match(graphicDeviceVersion);
					if (match.Success) {
						// For a version reading "OpenGL 3.3", the groups give major 3 and minor 3.
						// Since 3 is below the minimum major 4, the version is rejected, while 4.0
						// and 4.1 pass.
						var majorString = match.Groups[1].Value;
						var minorString = match.Groups[2].Value;
						var majorParse = int.TryParse(majorString, out major);
						var minorParse = int.TryParse(minorString, out minor);
						if (majorParse && minorParse) {
							if (major < OpenGLMajorMin) {
								version_fit = false;
								UnityEngine.Debug.LogFormat(
										"OpenGL is too old Major [{0}.{1}] is below min [{2}.{3}]",
										major,
										minor,
										OpenGLMajorMin,
										OpenGLMinorMin);
							} else if (major == OpenGLMajorMin && minor < OpenGLMinorMin) {
								version_fit = false;
								UnityEngine.Debug.LogFormat(
										"OpenGL is too old Major [{0}.{1}] is below min [{2}.{3}]",
										major,
										minor,
										OpenGLMajorMin,
										OpenGLMinorMin);
							}
						}
					} else {
						UnityEngine.Debug.LogFormat("Unable to understand graphicDeviceVersion we let user continue. regex doesn't match");
					}
				} catch (Exception e) {
					UnityEngine.Debug.LogFormat("Unable to understand graphicDeviceVersion we let user continue. Exeption raised [{0}]", e.Message);
				}

				if (!version_fit) {
					string messageFormat =
							"Your version of OpenGL[{0}.{1}] does not support {2}.This probably stems from your driver being an older version than what is supported.{2} requires OpenGL version {4}.{5} and newer.";
					string param_major = major.ToString();
					string param_minor = minor.ToString();
					string param_appName = "Endless Space 2";
					string param_osxMin = OsXMinVersion;
					string param_openglMajor = OpenGLMajorMin.ToString();
					string param_openglMinor = OpenGLMinorMin.ToString();
					string formattedText = string.Format(messageFormat, param_major, param_minor, param_appName, param_osxMin, param_openglMajor, param_openglMinor);
					uint messageBoxType = 0x00001010;
					User32.MessageBox(0, formattedText, Unity.Framework.Application.Name, messageBoxType);
					UnityEngine.Application.Quit();
				}
			}
		}
	}
}
