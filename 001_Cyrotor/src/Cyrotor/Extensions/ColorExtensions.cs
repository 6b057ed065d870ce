/*
 * Formats a color's RGB channels as a six-digit uppercase hex key; alpha is ignored.
 */
#region StdUsing
using U = UnityEngine;
using Cyrotor.Extensions;
#endregion

namespace Cyrotor.Extensions
{
    public static class ColorExtensions
    {
        #region Public Methods
        // UnityEngine.Color
        public static string ToAgeHexaKey(this U.Color color, bool includeSharp = true)
        {
            // Channels are truncated, not rounded: (1, 0.5, 0) gives 255, 127, 0, so "#FF7F00#".
            return string.Format(includeSharp ? "#{0:X2}{1:X2}{2:X2}#" : "{0:X2}{1:X2}{2:X2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
        }
        #endregion Public Methods
    }
}
