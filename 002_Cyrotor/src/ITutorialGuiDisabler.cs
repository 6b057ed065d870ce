/*
 * Service that tracks disabled tutorial keys. It registers GUI disabler targets, updates keys one
 * at a time and removes all disabled keys at once.
 */
using Cyrotor.Unity.Framework;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
public interface ITutorialGuiDisabler : IService
{
    bool IsKeyDisabled(StaticString key);

    void RegisterTarget(IGuiTutorialDisablerTarget target);

    void UnregisterTarget(IGuiTutorialDisablerTarget target);

    void UpdateDisabledKey(StaticString key, bool disable);

    void RemoveAllDisabledKeys();
}
