/*
 * Carries the resolution for a resolution-change event. It comes either as a Unity Resolution
 * struct or parsed from a string in VideoManager's "width x height (rate)" form.
 */
using System;

using UnityEngine;


namespace Cyrotor.Unity.Video
{
    public class VideoResolutionChangeEventArgs : EventArgs
    {
        #region Constructors

        public VideoResolutionChangeEventArgs(Resolution resolution)
        {
            this.Resolution = resolution;
        }

        /// <summary>
        /// The text is split with VideoManager.ResolutionSeparators, so "800x600" gives 800x600
        /// with refresh rate 0, and "1920 x 1080 (60 Hz)" gives 1920x1080 at 60. Non-numeric tokens
        /// make int.Parse throw.
        /// </summary>
        public VideoResolutionChangeEventArgs(string resolution)
        {
            int width = 0;
            int height = 0;
            int refreshRate = 0;
            string[] resolutions = resolution.Split(VideoManager.ResolutionSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (2 <= resolutions.Length)
            {
                width = int.Parse(resolutions[0].Trim());
                height = int.Parse(resolutions[1].Trim());
                if (3 <= resolutions.Length)
                {
                    refreshRate = int.Parse(resolutions[2].Trim());
                }
            }
            else
            {
                // Fewer than two tokens, for example "1080p", cannot give both a width and a
                // height.
                throw new FormatException("Invalid format for resolution string.");
            }

            this.Resolution = new Resolution() { height = height, refreshRate = refreshRate, width = width };
        }

        #endregion

        #region Public properties

        public Resolution Resolution { get; private set; }

        #endregion
    }
}
