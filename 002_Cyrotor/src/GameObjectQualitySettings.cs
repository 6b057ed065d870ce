/*
 * Turns a target GameObject on or off depending on whether Unity's current quality level lies
 * within a serialized minimum-to-maximum range. Awake picks the target, subscribes to the video
 * options service's QualityChange event and applies the range once. Each change event reapplies
 * it, and OnDestroy unsubscribes from the same service.
 */
#region

using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Video;
using UnityEngine;

#endregion

public class GameObjectQualitySettings : MonoBehaviour
{
    #region QualityLevel enum

    /// <summary>
    /// Values are compared directly with the integer that QualitySettings.GetQualityLevel returns,
    /// so 0 is Fastest and 5 is Fantastic.
    /// </summary>
    private enum QualityLevel
    {
        Fastest = 0,
        Fast = 1,
        Simple = 2,
        Good = 3,
        Beautiful = 4,
        Fantastic = 5
    }

    #endregion

    #region Fields

    [SerializeField] private GameObject target;

    [SerializeField] private QualityLevel minQualityLevel;

    [SerializeField] private QualityLevel maxQualityLevel = QualityLevel.Fantastic;

    #endregion

    #region Methods

    private void Awake()
    {
        // If no target is set, this component's own GameObject is the one switched.
        if (this.target == null)
        {
            this.target = this.gameObject;
        }

        IVideoOptionsService videoOptions = Services.GetService<IVideoOptionsService>();
        videoOptions.QualityChange += QualityChanged;

        this.UpdateTarget();
    }

    private void OnDestroy()
    {
        IVideoOptionsService videoOptions = Services.GetService<IVideoOptionsService>();
        videoOptions.QualityChange -= QualityChanged;
    }

    private void QualityChanged(object sender, VideoQualityLevelChangeEventArgs e)
    {
        this.UpdateTarget();
    }

    private void UpdateTarget()
    {
        int qualityLevel = QualitySettings.GetQualityLevel();
        // Both bounds are inclusive; with min Simple (2) and max Good (3), levels 2 and 3 activate
        // the target and level 4 deactivates it. If min is above max, the target is never active.
        Boolean setActive = this.minQualityLevel <= (QualityLevel) qualityLevel && (QualityLevel) qualityLevel <= this.maxQualityLevel;

        this.target.SetActive(setActive);
    }

    #endregion
}
