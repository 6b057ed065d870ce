/*
 * Drop-list option attribute whose items are the screen resolutions Unity reports, filtered and
 * formatted into one shared static array. The static constructor fills that array with a 1280x720
 * minimum; a later call to Reset rebuilds it, and every instance's Items getter returns the same
 * array.
 */
namespace Cyrotor.Unity.Options
{
    using System.Collections.Generic;

    using UnityEngine;

    public class OptionTypeResolutionsDroplistAttribute : OptionTypeDropListAttribute
    {
        private const int MinimumWidth = 1280;
        private const int MinimumHeight = 720;

        private static string[] resolutions;

        static OptionTypeResolutionsDroplistAttribute()
        {
            Reset(MinimumWidth, MinimumHeight);
        }

        public OptionTypeResolutionsDroplistAttribute(string title)
            : base(title, null)
        {
        }

        /// <summary>
        /// Items always reads the shared static list, and any assignment is discarded.
        /// </summary>
        public override string[] Items
        {
            get
            {
                return resolutions;
            }
            set
            {
            }
        }

        /// <summary>
        /// With the default minimums of zero, no size is dropped for being small; outside
        /// fullscreen, sizes larger than the current resolution in either dimension are skipped.
        /// </summary>
        public static void Reset(int minimumWidth = 0, int minimumHeight = 0)
        {
            List<string> tempResolutions = new List<string>();
            foreach (var resolution in Screen.resolutions)
            {
                if (resolution.width < minimumWidth)
                {
                    continue;
                }
                if (resolution.height < minimumHeight)
                {
                    continue;
                }
                if (resolution.width > Screen.currentResolution.width && !Screen.fullScreen)
                {
                    continue;
                }
                if (resolution.height > Screen.currentResolution.height && !Screen.fullScreen)
                {
                    continue;
                }
                // Entries read like "1920x1080 (60)"; identical text is kept once, so the same
                // size at two refresh rates gives two entries.
                string s = string.Format("{0}x{1} ({2})", resolution.width, resolution.height, resolution.refreshRate);
                if (!tempResolutions.Contains(s))
                {
                    tempResolutions.Add(s);
                }
            }
            resolutions = tempResolutions.ToArray();
        }
    }
}
