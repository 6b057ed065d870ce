/*
 * Serializable screen container index. GetContainer resolves it through AgeManager.Instance on
 * each call, and that instance must already exist.
 */
using System;
using UnityEngine;

[Serializable]
public struct AgeScreenContainerId
{
    [SerializeField]
    private int index;

    public AgeScreenContainerId(int index)
    {
        this.index = index;
    }

    public int Index
    {
        get { return index; }
    }

    public IAgeScreenContainer GetContainer()
    {
        Age.AssertNotNull(AgeManager.Instance);
        return AgeManager.Instance.GetScreenContainerAt(index);
    }
}
