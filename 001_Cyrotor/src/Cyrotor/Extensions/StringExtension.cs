/*
 * Provides small string helpers: a case-insensitive contains, brace escaping for format strings,
 * an array join, a command-line splitter that respects quotes, and a way to strip the assembly
 * part from a type name.
 */
namespace Cyrotor.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class StringExtension
	{
        public static bool ContainsCaseInsensitive(this string s, string searchedString)
        {
            return s.IndexOf(searchedString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string EscapeCurlyBrackets(this string s)
        {
            // For example, "a{b}" becomes "a{{b}}", which string.Format renders back as "a{b}".
            return s.Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// A null array gives an empty string. For example, ("-", [1,2,3]) gives "1-2-3".
        /// </summary>
        public static string Join<T>(string separator, T[] elements)
        {
            if (elements == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < elements.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(separator);
                }
                sb.Append(elements[i]);
            }
            return sb.ToString();
        }

        public static IEnumerable<string> SplitEscapedCommandLine(this string commandLine)
        {
            // Each match starts at the beginning or after a space and takes either a double-quoted
            // run, where "" stands for a literal quote, or a run of non-spaces. For example, run
            // "b c" yields run and "b c", with the quotes kept.
            Regex regularExpression = new Regex("(?:^| )(\"(?:[^\"]+|\"\")*\"|[^ ]*)", RegexOptions.Compiled);
            foreach (Match match in regularExpression.Matches(commandLine))
                yield return match.Value.TrimStart(new[] { ' ' });
        }

        /// <summary>
        /// Returns everything before the first comma outside square brackets, e.g. "Foo.Bar, Asm" gives "Foo.Bar"; null or
        /// empty input is returned unchanged.
        /// </summary>
        public static string TypeNameFromAssemblyQualifiedName(this string s)
        {
            if (string.IsNullOrEmpty(s)) return s;

            int comma = IndexOfTopLevelComma(s);
            if (comma < 0) throw new FormatException(string.Format("Not An Assembly Qualified Name ({0})", s));

            return s.Substring(0, comma);
        }

        /// <summary>
        /// A backslash skips the next character, and commas inside brackets, such as generic
        /// arguments, are ignored. For example, "List`1[[A, X]], Y" yields the comma after "]]".
        /// </summary>
        private static int IndexOfTopLevelComma(string s)
        {
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\') i++;
                else if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == ',' && depth == 0) return i;
            }
            return -1;
        }
    }
}
