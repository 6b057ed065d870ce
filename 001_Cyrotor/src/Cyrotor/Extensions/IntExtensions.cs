#region StdUsing
using System.Runtime.CompilerServices;
#endregion StdUsing

namespace Cyrotor.Extensions
{
    public static class IntExtensions
    {
        #region Public Methods

        /// <summary>
        /// Convert an int to a string with the common format "########0", with an optional '+' or '-' sign
        /// </summary>
        /// <param name="i">Number to convert</param>
        /// <param name="signed">true if the signe should be print even for positive numbers</param>
        /// <returns>String that represent the numbert</returns>
        [MethodImpl(256 /*MethodImplOptions.AggressiveInlining*/)]
        public static string ToString(this int i, bool signed = false)
        {
            // One digit is always printed and there are no leading zeros: 0 gives "0", 1234 gives
            // "1234".
            var format = IntExtensions.BaseFormat;
            // The three sections cover positive, negative and zero: 5 gives "+5", -5 gives "-5", 0
            // gives "+0".
            if (signed) format = "+" + format + ";-" + format + ";+0";
            return i.ToString(format);
        }

        #endregion Public Methods

        #region Private and Internal Fields

        private const string BaseFormat = "########0";

        #endregion Private and Internal Fields
    }
}
