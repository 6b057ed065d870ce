/*
 * Static helper hub for the GUI layer. It holds diagnostics wrappers tagged with the GUI flag,
 * named stopwatch profiling, and lazily cached lookups of the GUI service and the GuiElement
 * database. It also has text, colour and texture helpers that resolve GuiElement entries by name.
 * The lookup helpers all go through GuiElementsDatabase. On a missing or incomplete entry they log
 * a warning and return a visible placeholder, an empty string, white, or a fallback texture
 * instead of throwing. Profiling state lives in one static dictionary shared by every caller, so
 * each identifier must be started once and then stopped once.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
namespace Cyrotor.Unity.Gui
{
	public class Gui
	{
		/// <summary>
		/// Size keys matched against the Size attribute of icon definitions when calling
		/// GetTexture.
		/// </summary>
		public static class ImageSize
		{
			public static StaticString Large = new StaticString("Large");
			public static StaticString Small = new StaticString("Small");
		}
		private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.GUI;
		/// <summary>
		/// Stopwatches keyed by profiling identifier; an entry exists from StartProfiling until
		/// StopProfiling removes it.
		/// </summary>
		private static Dictionary<string, Stopwatch> stopwatchesByIdentifiers = new Dictionary<string, Stopwatch>();
		/// <summary>
		/// Cache for GuiService. It stays null until Services returns a non-null service, so the
		/// lookup repeats until one is registered.
		/// </summary>
		private static IGuiService privateGuiService = null;
		private static IDatabase<GuiElement> guiElementsDatabase = null;
		/// <summary>
		/// Calls to these Conditional methods, and the evaluation of their arguments, are removed
		/// from any caller compiled without ENABLE_DIAGNOSTICS or UNITY_EDITOR. The #define at the
		/// top of this file only covers calls made inside this file.
		/// </summary>
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				StackTrace stackTrace = new StackTrace(1, true);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void Assert(string format, params object[] args)
		{
			StackTrace stackTrace = new StackTrace(1, true);
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				StackTrace stackTrace = new StackTrace(1, true);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void AssertNotNull(object objectReference)
		{
			if (objectReference == null)
			{
				StackTrace stackTrace = new StackTrace(1, true);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void Log(string format, params object[] args)
		{
			// Skipping one frame makes the captured stack start at the caller of Log rather than
			// inside it; the other logging wrappers do the same.
			StackTrace stackTrace = new StackTrace(1, true);
			Diagnostics.LogInternal(LogType.Log, Diagnostics.Flags.GUI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void LogError(string format, params object[] args)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Diagnostics.LogInternal(LogType.Error, Diagnostics.Flags.GUI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void LogException(Exception exception)
		{
			Diagnostics.LogException(Diagnostics.Flags.GUI, exception);
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void LogWarning(string format, params object[] args)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Diagnostics.LogInternal(LogType.Warning, Diagnostics.Flags.GUI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void LogDebug(string format, params object[] args)
		{
			// LogDebug and LogProfiling only emit when a GUI service is registered and in debug
			// mode, so profiling messages are silent otherwise.
			IGuiService guiService = Services.GetService<IGuiService>();
			if (guiService != null && guiService.DebugMode)
			{
				StackTrace stackTrace = new StackTrace(1, true);
				Diagnostics.LogInternal(LogType.Log, Diagnostics.Flags.GUI, "[Debug] " + string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void LogProfiling(string format, params object[] args)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			if (guiService != null && guiService.DebugMode)
			{
				StackTrace stackTrace = new StackTrace(1, true);
				Diagnostics.LogInternal(LogType.Log, Diagnostics.Flags.GUI, "[Profiling] " + string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void StartProfiling(string identifier, bool startNow = true)
		{
			// The Begin message is logged even when the identifier is a duplicate and no new
			// stopwatch is created.
			Gui.LogProfiling(identifier + " - Begin", new object[0]);
			if (!Gui.stopwatchesByIdentifiers.ContainsKey(identifier))
			{
				Stopwatch stopwatch = new Stopwatch();
				Gui.stopwatchesByIdentifiers.Add(identifier, stopwatch);
				// With startNow false the stopwatch is registered stopped, so time only accrues
				// after ResumeProfiling.
				if (startNow)
				{
					stopwatch.Start();
				}
			}
			else
			{
				Gui.LogWarning("Trying to start a profiling using an identifier that already exists.", new object[0]);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void StopProfiling(string identifier)
		{
			Stopwatch stopwatch;
			if (Gui.stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
			{
				stopwatch.Stop();
				// ElapsedMilliseconds sums every running span and excludes pauses: running 10 ms,
				// pausing, then running 5 ms more reports 15 ms.
				Gui.LogProfiling(identifier + " - End ({0} ms)", new object[]
				{
					stopwatch.ElapsedMilliseconds
				});
				// Removing the entry frees the identifier for a new StartProfiling.
				Gui.stopwatchesByIdentifiers.Remove(identifier);
			}
			else
			{
				Gui.LogWarning("Trying to stop a profiling using an identifier that doesn't exist.", new object[0]);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void PauseProfiling(string identifier)
		{
			Stopwatch stopwatch;
			if (Gui.stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
			{
				// Stop keeps the accumulated time, and ResumeProfiling continues from it.
				stopwatch.Stop();
			}
			else
			{
				Gui.LogWarning("Trying to pause a profiling using an identifier that doesn't exist.", new object[0]);
			}
		}
		[Conditional("ENABLE_DIAGNOSTICS"), Conditional("UNITY_EDITOR")]
		public static void ResumeProfiling(string identifier)
		{
			Stopwatch stopwatch;
			if (Gui.stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
			{
				stopwatch.Start();
			}
			else
			{
				Gui.LogWarning("Trying to resume a profiling using an identifier that doesn't exist.", new object[0]);
			}
		}
		/// <summary>
		/// Handler for coroutine exceptions. It has no Conditional attribute, so calls to it stay
		/// in every build.
		/// </summary>
		public static void CoroutineExceptionCb(object sender, CoroutineExceptionEventArgs e)
		{
			Diagnostics.LogException(Diagnostics.Flags.GUI, e.Exception);
		}
		public static IGuiService GuiService
		{
			get
			{
				if (Gui.privateGuiService == null)
				{
					Gui.privateGuiService = Services.GetService<IGuiService>();
				}
				return Gui.privateGuiService;
			}
		}
		public static Cyrotor.Unity.Game.Game Game
		{
			get
			{
				// The game service is fetched on every access rather than cached like GuiService.
				IGameService gameService = Services.GetService<IGameService>();
				global::Cyrotor.Unity.Gui.Gui.Assert(gameService != null);
				return gameService.Game as Cyrotor.Unity.Game.Game;
			}
		}
		public static IDatabase<GuiElement> GuiElementsDatabase
		{
			get
			{
				// Fetched once and kept; every name lookup below goes through this database.
				if (Gui.guiElementsDatabase == null)
				{
					Gui.guiElementsDatabase = Databases.GetDatabase<GuiElement>(true);
				}
				return Gui.guiElementsDatabase;
			}
		}
		public static Texture2D GetTransparentTexture()
		{
			return AgeManager.Instance.FindDynamicTexture("Bitmaps/Atlased/Transparent", false, false);
		}
		/// <summary>
		/// Wraps text in #RRGGBB#...#REVERT# markup, using channels scaled to 0-255 and truncated.
		/// For example, red 1, green 0.5, blue 0 with non-zero alpha gives #FF7F00#text#REVERT#,
		/// since 127.5 truncates to 127. Alpha is not encoded, and a fully transparent colour
		/// returns the text unmarked.
		/// </summary>
		public static string ColorizeText(string text, Color color)
		{
			if (color.a > 0f)
			{
				return string.Format("#{1:X2}{2:X2}{3:X2}#{0}#REVERT#", new object[]
				{
					text,
					(int)(color.r * 255f),
					(int)(color.g * 255f),
					(int)(color.b * 255f)
				});
			}
			return text;
		}
		public static Color ChangeAlpha(Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}
		public static GuiElement GetGuiElement(StaticString guiElementName)
		{
			return global::Cyrotor.Unity.Gui.Gui.GuiElementsDatabase.GetValue(guiElementName);
		}
		public static ExtendedGuiElement GetExtendedGuiElement(StaticString guiElementName)
		{
			GuiElement value = global::Cyrotor.Unity.Gui.Gui.GuiElementsDatabase.GetValue(guiElementName);
			return value as ExtendedGuiElement;
		}
		public static string GetTitle(StaticString guiElementName)
		{
			GuiElement guiElement = global::Cyrotor.Unity.Gui.Gui.GetGuiElement(guiElementName);
			if (guiElement == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Cannot find the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				// A missing element yields its own name with a suffix, tinted with the colour
				// built from 255/160/255, so the gap is visible on screen; GetDescription and
				// GetAltTitle do the same.
				return global::Cyrotor.Unity.Gui.Gui.ColorizeText((string)guiElementName + " (missing GuiElement)", global::Cyrotor.Unity.Gui.Gui.ColorFrom255Based(255, 160, 255, 255));
			}
			if (guiElement.Title == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("No Title for the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				// An element that exists but has no title gives an empty string rather than the
				// placeholder.
				return string.Empty;
			}
			return guiElement.Title;
		}
		public static string GetDescription(StaticString guiElementName)
		{
			GuiElement guiElement = global::Cyrotor.Unity.Gui.Gui.GetGuiElement(guiElementName);
			if (guiElement == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Cannot find the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				return global::Cyrotor.Unity.Gui.Gui.ColorizeText((string)guiElementName + " (missing GuiElement)", global::Cyrotor.Unity.Gui.Gui.ColorFrom255Based(255, 160, 255, 255));
			}
			if (guiElement.Description == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("No Description for the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				return string.Empty;
			}
			return guiElement.Description;
		}
		/// <summary>
		/// The symbol string is resolved in this order. It is the element's symbol, coloured if
		/// asked. If the element is extended but has no symbol, it is the localized alt title or
		/// title. For a plain GuiElement it is the localized title. For an unknown name it is an
		/// empty string, logged only at Log level.
		/// </summary>
		public static string GetSymbolString(StaticString extendedGuiElementName, bool colorized, bool returnAltTitleIfEmpty)
		{
			ExtendedGuiElement extendedGuiElement = global::Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(extendedGuiElementName);
			if (extendedGuiElement == null)
			{
				GuiElement guiElement = global::Cyrotor.Unity.Gui.Gui.GetGuiElement(extendedGuiElementName);
				if (guiElement == null)
				{
					global::Cyrotor.Unity.Gui.Gui.Log("Cannot find the ExtendedGuiElement '{0}'", new object[]
					{
						extendedGuiElementName
					});
					return string.Empty;
				}
				return AgeLocalizer.Instance.LocalizeString(guiElement.Title, null);
			}
			else
			{
				string symbolString = global::Cyrotor.Unity.Gui.Gui.GetSymbolString(extendedGuiElement, colorized);
				if (string.IsNullOrEmpty(symbolString))
				{
					// returnAltTitleIfEmpty picks GetAltTitle, which itself falls back to Title
					// when AltTitle is empty.
					return AgeLocalizer.Instance.LocalizeString((!returnAltTitleIfEmpty) ? global::Cyrotor.Unity.Gui.Gui.GetTitle(extendedGuiElementName) : global::Cyrotor.Unity.Gui.Gui.GetAltTitle(extendedGuiElementName), null);
				}
				return symbolString;
			}
		}
		public static string GetSymbolString(ExtendedGuiElement extendedGuiElement, bool colorized)
		{
			// Null or symbol-less elements give an empty string, which the overload above treats
			// as the cue to fall back to a title.
			if (extendedGuiElement == null || string.IsNullOrEmpty(extendedGuiElement.SymbolString))
			{
				return string.Empty;
			}
			if (!colorized)
			{
				return extendedGuiElement.SymbolString;
			}
			return global::Cyrotor.Unity.Gui.Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
		}
		/// <summary>
		/// Looks up the icon path for the given size in the element's icons and loads it. An empty
		/// size, no icon of that size, or a texture that fails to load each return fallbackTexture,
		/// or Unity's white texture when none is given. Only the no-icon case returns without a
		/// warning.
		/// </summary>
		public static Texture2D GetTexture(GuiElement guiElement, StaticString size, Texture2D fallbackTexture = null)
		{
			global::Cyrotor.Unity.Gui.Gui.AssertNotNull(guiElement);
			if (StaticString.IsNullOrEmpty(size))
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Empty texture size for GuiElement '{0}'", new object[]
				{
					guiElement.Name
				});
				return fallbackTexture ?? Texture2D.whiteTexture;
			}
			// The indexer returns an empty string, not null, when no icon has this size.
			string iconPath = guiElement.Icons[size];
			if (string.IsNullOrEmpty(iconPath))
			{
				return fallbackTexture ?? Texture2D.whiteTexture;
			}
			Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(iconPath, true, false);
			if (texture2D == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Texture '{0}' not found for GuiElement '{1}'", new object[]
				{
					iconPath,
					guiElement.Name
				});
				return fallbackTexture ?? Texture2D.whiteTexture;
			}
			return texture2D;
		}
		public static Texture2D GetTexture(StaticString guiElementName, StaticString size, Texture2D fallbackTexture = null)
		{
			GuiElement guiElement = global::Cyrotor.Unity.Gui.Gui.GetGuiElement(guiElementName);
			if (guiElement == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Cannot find the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				return fallbackTexture ?? Texture2D.whiteTexture;
			}
			return global::Cyrotor.Unity.Gui.Gui.GetTexture(guiElement, size, fallbackTexture);
		}
		public static Color GetColor(StaticString extendedGuiElementName, bool silent = false)
		{
			ExtendedGuiElement extendedGuiElement = global::Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(extendedGuiElementName);
			if (extendedGuiElement == null)
			{
				if (!silent)
				{
					global::Cyrotor.Unity.Gui.Gui.LogWarning("Cannot find the ExtendedGuiElement '{0}'", new object[]
					{
						extendedGuiElementName
					});
				}
				// White is the default for a missing entry; silent suppresses only the warning,
				// not the fallback.
				return Color.white;
			}
			return extendedGuiElement.Color;
		}
		public static string GetAltTitle(StaticString guiElementName)
		{
			GuiElement guiElement = global::Cyrotor.Unity.Gui.Gui.GetGuiElement(guiElementName);
			if (guiElement == null)
			{
				global::Cyrotor.Unity.Gui.Gui.LogWarning("Cannot find the GuiElement '{0}'", new object[]
				{
					guiElementName
				});
				return global::Cyrotor.Unity.Gui.Gui.ColorizeText((string)guiElementName + " (missing GuiElement)", global::Cyrotor.Unity.Gui.Gui.ColorFrom255Based(255, 160, 255, 255));
			}
			string title = guiElement.Title;
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			// AltTitle is used only when it is non-empty; otherwise Title is returned as is, which
			// may be null.
			if (extendedGuiElement == null || string.IsNullOrEmpty(extendedGuiElement.AltTitle))
			{
				return title;
			}
			return extendedGuiElement.AltTitle;
		}
		/// <summary>
		/// Coroutine that re-polls Services once per yielded step until T is registered. It returns
		/// no value, so callers fetch the service again after it finishes, and it never ends if the
		/// service never appears.
		/// </summary>
		public static IEnumerator WaitForService<T>() where T : class, IService
		{
			T service = Services.GetService<T>();
			while (service == null)
			{
				yield return null;
				service = Services.GetService<T>();
			}
		}
		public static bool TryFormatSymbol(string symbol, out string formattedsymbol, bool silent = true)
		{
			// Returns false with an empty output for an empty symbol, for a name that is unknown
			// or not an ExtendedGuiElement, or for an element without a symbol string. Only the
			// first two cases log a warning.
			if (string.IsNullOrEmpty(symbol))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.GUI, "Trying to fetch empty symbol", new object[0]);
				formattedsymbol = string.Empty;
				return false;
			}
			ExtendedGuiElement extendedGuiElement = global::Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement((StaticString)symbol);
			if (extendedGuiElement == null)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.GUI, "Trying to fetch symbol <" + symbol + "> while there is no ExtendedGuiElement in the database", new object[0]);
				formattedsymbol = string.Empty;
				return false;
			}
			if (string.IsNullOrEmpty(extendedGuiElement.SymbolString))
			{
				formattedsymbol = string.Empty;
				return false;
			}
			// A symbol starting with '%' is localized before colouring; any other symbol is
			// coloured literally.
			if (extendedGuiElement.SymbolString[0] == '%')
			{
				formattedsymbol = global::Cyrotor.Unity.Gui.Gui.ColorizeText(AgeLocalizer.Instance.LocalizeString(extendedGuiElement.SymbolString, null), extendedGuiElement.Color);
				return true;
			}
			formattedsymbol = global::Cyrotor.Unity.Gui.Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
			return true;
		}
		public static Color ColorFrom255Based(int r, int g, int b, int a)
		{
			// Each 0-255 channel is divided by 255, so 255 gives 1.0 and 128 about 0.502; values
			// outside 0-255 are not clamped.
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}
}
