/*
 * Describes a key chord as modifier flags plus an ordered list of ordinary key codes, and converts
 * it to and from text. FromString and ToString(separator) use the same modifier names and the same
 * fixed order. Text written by one therefore reads back with the other when both use the same
 * separator. ToLocalizedString builds the same parts from localized names for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cyrotor.Unity.Input
{
	public class KeyCombination : IEquatable<KeyCombination>
	{
		/// <summary>
		/// Shared combination with no modifiers and no keys.
		/// </summary>
		public static KeyCombination None = new KeyCombination();

		public Input.KeyModifier Modifiers;

		public List<KeyCode> KeyCodes = new List<KeyCode>();

		public KeyCombination()
		{
			KeyCodes = new List<KeyCode>();
			Modifiers = Input.KeyModifier.None;
		}

		/// <summary>
		/// A single key stays an ordinary key even if it is a modifier, so LeftShift alone is kept
		/// as a key code. With several keys, left and right modifier keys fold into one flag each
		/// and the other keys keep their order: [LeftControl, S] gives Ctrl with keys [S].
		/// </summary>
		public KeyCombination(List<KeyCode> keyCodes)
		{
			KeyCodes = new List<KeyCode>();
			Modifiers = Input.KeyModifier.None;
			if (keyCodes.Count == 1)
			{
				KeyCodes.Add(keyCodes[0]);
				return;
			}
			for (int i = 0; i < keyCodes.Count; i++)
			{
				switch (keyCodes[i])
				{
				case KeyCode.RightControl:
				case KeyCode.LeftControl:
					Modifiers |= Input.KeyModifier.Ctrl;
					break;
				case KeyCode.RightShift:
				case KeyCode.LeftShift:
					Modifiers |= Input.KeyModifier.Shift;
					break;
				case KeyCode.RightAlt:
				case KeyCode.LeftAlt:
					Modifiers |= Input.KeyModifier.Alt;
					break;
				case KeyCode.RightApple:
				case KeyCode.LeftApple:
					Modifiers |= Input.KeyModifier.WindowsOrApple;
					break;
				default:
					KeyCodes.Add(keyCodes[i]);
					break;
				}
			}
		}

		public static KeyCombination FromString(string keyCombinationString, string separator)
		{
			KeyCombination keyCombination = new KeyCombination();
			// Empty pieces are kept here, but they fail to parse below and are dropped.
			string[] keyNames = keyCombinationString.Split(new string[1]
			{
				separator
			}, StringSplitOptions.None);
			if (keyNames == null)
			{
				return KeyCombination.None;
			}
			for (int i = 0; i < keyNames.Length; i++)
			{
				if (keyNames[i] == "Ctrl")
				{
					keyCombination.Modifiers |= Input.KeyModifier.Ctrl;
				}
				else if (keyNames[i] == "Shift")
				{
					keyCombination.Modifiers |= Input.KeyModifier.Shift;
				}
				else if (keyNames[i] == "Alt")
				{
					keyCombination.Modifiers |= Input.KeyModifier.Alt;
				}
				else if (keyNames[i] == "WindowsOrApple")
				{
					keyCombination.Modifiers |= Input.KeyModifier.WindowsOrApple;
				}
				else
				{
					// Other names are parsed as KeyCode enum names, and a name that does not parse
					// is skipped without an error.
					try
					{
						keyCombination.KeyCodes.Add((KeyCode)Enum.Parse(typeof(KeyCode), keyNames[i]));
					}
					catch
					{
					}
				}
			}
			return keyCombination;
		}

		public string ToLocalizedString()
		{
			return ToLocalizedString(" + ");
		}

		public override string ToString()
		{
			return ToString(" + ");
		}

		/// <summary>
		/// Modifiers come first in the order Ctrl, Shift, Alt, then the Windows key, followed by
		/// the keys, and each name goes through LocalizeKeyCode.
		/// </summary>
		public string ToLocalizedString(string separator)
		{
			string text = string.Empty;
			if (Modifiers != 0)
			{
				if ((Modifiers & Input.KeyModifier.Ctrl) != 0)
				{
					text = Append(text, separator, LocalizeKeyCode("Ctrl"));
				}
				if ((Modifiers & Input.KeyModifier.Shift) != 0)
				{
					text = Append(text, separator, LocalizeKeyCode("Shift"));
				}
				if ((Modifiers & Input.KeyModifier.Alt) != 0)
				{
					text = Append(text, separator, LocalizeKeyCode("Alt"));
				}
				if ((Modifiers & Input.KeyModifier.WindowsOrApple) != 0)
				{
					// Looked up under "Windows", not under the flag's name.
					text = Append(text, separator, LocalizeKeyCode("Windows"));
				}
			}
			for (int i = 0; i < KeyCodes.Count; i++)
			{
				string keyCode = KeyCodes[i].ToString();
				text = Append(text, separator, LocalizeKeyCode(keyCode));
			}
			return text;
		}

		/// <summary>
		/// For Ctrl|Shift with keys [S] and separator " + ", this gives "Ctrl + Shift + S".
		/// </summary>
		public string ToString(string separator)
		{
			string text = string.Empty;
			if (Modifiers != 0)
			{
				if ((Modifiers & Input.KeyModifier.Ctrl) != 0)
				{
					text = Append(text, separator, "Ctrl");
				}
				if ((Modifiers & Input.KeyModifier.Shift) != 0)
				{
					text = Append(text, separator, "Shift");
				}
				if ((Modifiers & Input.KeyModifier.Alt) != 0)
				{
					text = Append(text, separator, "Alt");
				}
				if ((Modifiers & Input.KeyModifier.WindowsOrApple) != 0)
				{
					text = Append(text, separator, "WindowsOrApple");
				}
			}
			for (int i = 0; i < KeyCodes.Count; i++)
			{
				string keyCode = KeyCodes[i].ToString();
				text = Append(text, separator, keyCode);
			}
			return text;
		}

		/// <summary>
		/// Key order matters, so [A, B] does not equal [B, A]; the modifiers are compared after the
		/// keys.
		/// </summary>
		public bool Equals(KeyCombination other)
		{
			if (KeyCodes.Count != other.KeyCodes.Count)
			{
				return false;
			}
			for (int i = 0; i < KeyCodes.Count; i++)
			{
				if (KeyCodes[i] != other.KeyCodes[i])
				{
					return false;
				}
			}
			return Modifiers == other.Modifiers;
		}

		/// <summary>
		/// The separator goes only between parts, never before the first one.
		/// </summary>
		private string Append(string text, string separator, string keyCode)
		{
			if (!string.IsNullOrEmpty(text))
			{
				text += separator;
			}
			text += keyCode;
			return text;
		}

		private string LocalizeKeyCode(string keyCode)
		{
			if (string.IsNullOrEmpty(keyCode))
			{
				return string.Empty;
			}
			if (AgeLocalizer.Instance != null)
			{
				// A result equal to the lookup key counts as untranslated, and the plain key name
				// is returned instead.
				string localizationKey = "%KeyCode" + keyCode;
				string localizedText = AgeLocalizer.Instance.LocalizeString(localizationKey, keyCode);
				if (localizedText != localizationKey)
				{
					return localizedText;
				}
			}
			return keyCode;
		}
	}
}
