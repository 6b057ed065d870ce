/*
 * Static text helpers with two shared separator sets: splitting that keeps the separators, chained
 * substring replacement, wildcard matching with '*' and '?', and separator removal.
 */
using System.Collections.Generic;
using System.Threading;

namespace Cyrotor
{
	public static class String
	{
		#region Statics
		public static char[] Separators = new char[] { ';', ',' };
		public static char[] ExtendedSeparators = new char[] { ';', ',', '/', '\\', ' ', '\t', '.','\'', '\n' };
		#endregion

		#region Public Methods

		/// <summary>
		/// Yields each piece between separators and each separator as its own one-character string.
		/// Interlocked.Exchange acts as a swap: start takes the position after the separator, and
		/// index receives the old start. For example, "a,b;c" gives "a", ",", "b", ";", "c", and
		/// "a,,b" yields an empty piece between the two commas.
		/// </summary>
		public static IEnumerable<string> SplitAndKeep(string text, char[] separators)
		{
			int start = 0;
			int index = 0;

			while ((index = text.IndexOfAny(separators, start)) != -1)
			{
				index++;
				index = Interlocked.Exchange(ref start, index);
				yield return text.Substring(index, start - index - 1);
				yield return text.Substring(start - 1, 1);
			}

			if (start < text.Length)
			{
				yield return text.Substring(start);
			}
		}

		/// <summary>
		/// Applies the pairs in sequence, so a later key can match text produced by an earlier
		/// replacement. Returns whether the text changed. Null or empty text gives an empty result
		/// and false.
		/// </summary>
		public static bool Replace(string text, Dictionary<string, string> values, out string updatedText)
		{
			if (string.IsNullOrEmpty(text))
			{
				updatedText = string.Empty;
				return false;
			}

			updatedText = text;
			foreach (var pair in values)
			{
				updatedText = updatedText.Replace(pair.Key, pair.Value);
			}

			return (updatedText != text);
		}

		/// <summary>
		/// '*' matches any run of characters and '?' exactly one. The first loop matches literally
		/// up to the first '*'. The second loop remembers the last '*' in WildIndex and the retry
		/// position in ExpIndex; on a mismatch it restarts there, one character further on. Only
		/// trailing '*' may remain at the end. For example, "abcd" against "a*d" matches 'a',
		/// records the star, fails at 'b' and 'c', then matches 'd' and returns true.
		/// </summary>
		public static bool WildcardCompare(string expression, string wildcard, bool ignoreCase)
		{
			if (ignoreCase)
			{
				wildcard = wildcard.ToUpper();
				expression = expression.ToUpper();
			}

			int WildPos = 0;
			int WildIndex = wildcard.Length;
			int ExpPos = 0;
			int ExpIndex = expression.Length;

			while (ExpPos < expression.Length)
			{
				if (WildPos >= wildcard.Length)
				{
					return false;
				}

				if (wildcard[WildPos] == '*')
				{
					break;
				}

				if (wildcard[WildPos] != expression[ExpPos] && wildcard[WildPos] != '?')
				{
					return false;
				}

				WildPos++;
				ExpPos++;
			}

			while (ExpPos < expression.Length)
			{
				if (WildPos < wildcard.Length)
				{
					if (wildcard[WildPos] == '*')
					{
						WildPos++;
						if (WildPos == wildcard.Length)
						{
							return true;
						}
						WildIndex = WildPos;
						ExpIndex = ExpPos + 1;
					}
					else if (wildcard[WildPos] == expression[ExpPos] || wildcard[WildPos] == '?')
					{
						WildPos++;
						ExpPos++;
					}
					else
					{
						WildPos = WildIndex;
						ExpPos = ExpIndex++;
					}
				}
				else
				{
					WildPos = WildIndex;
					ExpPos = ExpIndex++;
				}
			}

			while (WildPos < wildcard.Length && wildcard[WildPos] == '*')
			{
				WildPos++;
			}

			if (WildPos < wildcard.Length)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Splits on the chosen separator set and concatenates the pieces, dropping every
		/// separator. For example, "a.b c" with the extended set gives "abc".
		/// </summary>
		public static string RemoveSeparators(this string expression, bool extendedSeparators = true)
		{
			string separator = string.Empty;
			var splittedStrings = expression.Split(extendedSeparators ? String.ExtendedSeparators : String.Separators);
			for (int i = 0; i < splittedStrings.Length; i++)
			{
				separator += splittedStrings[i];
			}

			return separator;
		}
		#endregion
	}
}
