/*
 * A cursor target that can push keys to the mouse cursor service and later withdraw all of them.
 * It records every key it adds so that RemoveMouseKeyAdded, or destruction, can remove them from
 * the service.
 */
#region Using Directives

using System.Collections.Generic;

using Cyrotor;

using UnityEngine;

using CursorTargetBase = Cyrotor.Unity.View.CursorTarget;

#endregion

public class CursorTarget : CursorTargetBase
{
    #region Fields

    /// <summary>
    /// Created on the first AddMouseKey. It may hold the same key twice, because each call appends.
    /// </summary>
    private List<StaticString> mouseKeyesAdded;
    #endregion
    #region Methods

    public void AddMouseKey(StaticString key)
    {
        IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
        if (this.mouseKeyesAdded == null)
        {
            this.mouseKeyesAdded = new List<StaticString>();
        }
        this.mouseKeyesAdded.Add(key);
        // The service ignores a key it already has, so adding twice here still leaves a single key
        // in the manager.
        mouseCursorService.AddKey(key);
    }
    
    public virtual void Release()
    {
    }

    protected void RemoveMouseKeyAdded()
    {
        if (this.mouseKeyesAdded == null)
        {
            return;
        }
        IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
        for (int i = 0; i < this.mouseKeyesAdded.Count; i++)
        {
            mouseCursorService.RemoveKey(this.mouseKeyesAdded[i]);
        }
        // Clearing the list makes a second call, such as the one in OnDestroy, remove nothing
        // more.
        this.mouseKeyesAdded.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Runs after the base teardown so keys still owned by this target do not outlive it.
        this.RemoveMouseKeyAdded();
    }
    #endregion
}
