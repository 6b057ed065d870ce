/*
 * A cursor target bound to a sibling galaxy entity component of type T on the same game object. It
 * finds the component in Awake and logs an error if none is found.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;

using CursorTargetBase = Cyrotor.Unity.View.CursorTarget;
using View = Cyrotor.Unity.View.View;
using Diagnostics = Cyrotor.Diagnostics;

#endregion

public class GalaxyEntityCursorTarget<T> : CursorTarget
    where T : GalaxyEntity
{
    #region Properties

    /// <summary>
    /// Set once in Awake; null if the game object has no T component.
    /// </summary>
    public T Entity { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Invoked when the behavior is awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.Entity = this.GetComponent<T>();
        if (this.Entity == null)
        {
            // The error is only logged, so code using Entity must still handle null.
            Diagnostics.LogError("Cannot find a sibling galaxy entity component on game object '{0}'.", this.gameObject.name);
        }
    }
    #endregion
}
