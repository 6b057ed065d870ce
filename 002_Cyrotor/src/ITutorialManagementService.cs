using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;
public interface ITutorialManagementService : IService
{
    event EventHandler KeyCollectionUpdated;

    StaticString[] ActiveKeys
    {
        get;
    }

    void AddKey(StaticString key);

    /// <summary>
    /// Removes the key.
    /// </summary>
    /// <returns><c>true</c>, if key was removed, <c>false</c> otherwise.</returns>
    /// <param name="key">Key.</param>
    bool RemoveKey(StaticString key);

    /// <summary>
    /// Separate from RemoveKey. It returns nothing, so callers get no report of whether the key was
    /// present.
    /// </summary>
    void ClearKey(StaticString key);

    bool ForceAutoPopup(GuiNotification notification);
}
