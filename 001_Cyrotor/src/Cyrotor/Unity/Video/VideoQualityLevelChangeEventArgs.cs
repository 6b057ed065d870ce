/*
 * Snapshots the name of the quality level Unity is running at when the args are created.
 * VideoManager creates one before and one after switching levels, so the same type reports the old
 * level or the new one.
 */
using System;

using UnityEngine;


namespace Cyrotor.Unity.Video
{
    public class VideoQualityLevelChangeEventArgs : EventArgs
    {
        #region Constructors

        public VideoQualityLevelChangeEventArgs()
        {
            int qualityLevel = UnityEngine.QualitySettings.GetQualityLevel();
            this.QualityLevel = UnityEngine.QualitySettings.names[qualityLevel];
        }

        #endregion

        #region Public properties

        public string QualityLevel { get; private set; }

        #endregion
    }
}
