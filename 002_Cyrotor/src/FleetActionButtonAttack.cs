/*
 * The attack button for a fleet. It keeps a list of garrison targets in the fleet's orbit, rebuilt
 * on Bind and whenever the orbit's docked entities or fleets change. CanBeExecuted requires at
 * least one target that passes the definition's check. A click attacks directly when every valid
 * target belongs to one displayed empire; otherwise it opens TargetSelectionModalWindow. Either
 * path posts an OrderEntityAction carrying the chosen garrison context.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class FleetActionButtonAttack : FleetActionButton
{
    #region Fields

    /// <summary>
    /// The orbit whose change events are subscribed; SetWatchedOrbit keeps at most one orbit
    /// subscribed at a time.
    /// </summary>
    private GameNode watchedOrbit;
    private TargetSelectionModalWindow privateTargetSelectionWindow;

    /// <summary>
    /// Filled by BuildTargetsList through ref; validTargets is the subset that passes
    /// CanBeExecuted, rebuilt on each refresh.
    /// </summary>
    private List<EntityActionContext_Garrison> potentialTargets = new List<EntityActionContext_Garrison>();
    private List<EntityActionContext_Garrison> validTargets = new List<EntityActionContext_Garrison>();
    #endregion

    #region Properties

    public AttackFleetActionDefinition AttackFleetActionDefinition
    {
        get
        {
            return this.EntityActionDefinition as AttackFleetActionDefinition;
        }
    }

    public TargetSelectionModalWindow TargetSelectionWindow
    {
        get
        {
            if (null == this.privateTargetSelectionWindow)
            {
                this.privateTargetSelectionWindow = Gui.GuiService.GetWindow<TargetSelectionModalWindow>();
            }
            return this.privateTargetSelectionWindow;
        }
    }

    #endregion

    #region Methods

    public override void Bind(IGameEntity entity, Empire playerEmpire)
    {
        // The base Bind runs first so that Fleet is set before its orbit is watched.
        base.Bind(entity, playerEmpire);

        this.SetWatchedOrbit(this.Fleet.Position.GetOrbit());
        this.RefreshTargets();
    }

    public override void Unbind()
    {
        // Unsubscribes from the orbit before the base unbind, so no change event reaches an
        // unbound button.
        this.SetWatchedOrbit(null);

        base.Unbind();
    }

    protected override bool CanBeExecuted()
    {
        if (!base.CanBeExecuted())
        {
            return false;
        }

        // With no valid targets, the button fails with NoAttackableFleet without checking anything
        // else.
        if (this.validTargets.Count <= 0)
        {
            FailureInfo.Add(FailureFlags.NoAttackableFleet, this.failureInfos);
            return false;
        }

        EntityActionContext_Garrison context;
        for (int index = 0; index < this.validTargets.Count; ++index)
        {
            context = this.validTargets[index];
            // The first target that passes clears the failures collected from earlier targets and
            // succeeds.
            if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, context, failureInfos))
            {
                FailureInfo.Clear(failureInfos);
                return true;
            }
        }

        // When no target passes, the collected failures are sorted and NoAttackableFleet is
        // appended.
        FailureInfo.SortDescending(failureInfos);
        FailureInfo.Add(FailureFlags.NoAttackableFleet, this.failureInfos);
        return false;
    }

    protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
    {
        if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, failureInfos))
        {
            return this.AttackFleetActionDefinition.GetAvailableContext(Fleet, failureInfos);
        }

        return null;
    }

    protected override void OnClickCb(UnityEngine.GameObject obj = null)
    {
        var orbit = this.Fleet.Position.GetOrbit();
        Game.AssertNotNull(orbit);
        // Attacks only when the fleet is a valid initiator and has targets; the sound below plays
        // whether or not anything starts.
        if (this.AttackFleetActionDefinition.IsInitiatorValid(this.Fleet) == true && this.validTargets.Count > 0)
        {
            if (this.HasMultipleValidTargets())
            {
                this.ShowSelectionWindow(this.validTargets, orbit);
            }
            else
            {
                this.StartEntityAction(this.validTargets[0]);
            }
        }
        Gui.PlaySound(4095162936u);
    }

    /// <summary>
    /// Returns true only when the valid targets span at least two displayed empires. For empires 4,
    /// 4, 7 it returns true at the third target; for 4, 4 it returns false, and the click attacks
    /// validTargets[0].
    /// </summary>
    private bool HasMultipleValidTargets()
    {
        if (this.validTargets.Count > 1)
        {
            int firstEmpireIndex = -1;
            for (int i = 0; i < this.validTargets.Count; i++)
            {
                Garrison garrison = this.validTargets[i].Garrison;
                
                if (firstEmpireIndex != garrison.DisplayedEmpire.Index)
                {
                    if (firstEmpireIndex == -1)
                    {
                        firstEmpireIndex = garrison.DisplayedEmpire.Index;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private void RefreshTargets()
    {
        this.AttackFleetActionDefinition.BuildTargetsList(this.Fleet, ref this.potentialTargets);

        this.validTargets.Clear();
        for (int index = 0; index < this.potentialTargets.Count; ++index)
        {
            if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, this.potentialTargets[index], failureInfos))
            {
                this.validTargets.Add(this.potentialTargets[index]);
            }
        }

        FailureInfo.SortDescending(failureInfos);
    }

    /// <summary>
    /// The old orbit is unsubscribed before the new one is subscribed; passing null only
    /// unsubscribes. Removing a new delegate works because delegates compare equal by target and
    /// method.
    /// </summary>
    private void SetWatchedOrbit(GameNode orbit)
    {
        if (this.watchedOrbit != null)
        {
            this.watchedOrbit.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.WatchedOrbit_OnDockedEntitiesCollectionChanged);
            this.watchedOrbit.DockedFleetsModified -= new EventHandler(this.OnDockedFleetsChanged);
        }

        this.watchedOrbit = orbit;

        if (this.watchedOrbit != null)
        {
            this.watchedOrbit.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.WatchedOrbit_OnDockedEntitiesCollectionChanged);
            this.watchedOrbit.DockedFleetsModified += new EventHandler(this.OnDockedFleetsChanged);
        }
    }

    /// <summary>
    /// Subscribes both window events each time; OnSelectionWindowClosed removes them, so one
    /// selection or cancel leaves no handlers behind.
    /// </summary>
    private void ShowSelectionWindow(List<EntityActionContext_Garrison> targets, GameNode orbit)
    {
        this.TargetSelectionWindow.TargetSelected += this.OnFleetSelected;
        this.TargetSelectionWindow.SelectionCanceled += this.OnSelectionWindowClosed;
        this.TargetSelectionWindow.ShowTargets(this.validTargets, orbit);
    }

    /// <summary>
    /// Posts without a ticket callback, so no result comes back to this button.
    /// </summary>
    private void StartEntityAction(EntityActionContext_Garrison context)
    {
        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);
        Order order = new OrderEntityAction(this.PlayerEmpire.Index, this.EntityActionDefinition, this.Fleet, context);
        playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        Gui.PlaySound(3860319225u);
    }

    /// <summary>
    /// Unsubscribes before posting, so the window's events no longer reach this button afterwards.
    /// </summary>
    private void OnFleetSelected(EntityActionContext_Garrison target)
    {
        this.OnSelectionWindowClosed();
        this.StartEntityAction(target);
    }

    private void OnSelectionWindowClosed()
    {
        this.TargetSelectionWindow.TargetSelected -= this.OnFleetSelected;
        this.TargetSelectionWindow.SelectionCanceled -= this.OnSelectionWindowClosed;
    }

    /// <summary>
    /// Any change to the orbit's docked entities rebuilds the targets, so enablement and the click
    /// follow the current garrisons.
    /// </summary>
    private void WatchedOrbit_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshTargets();
    }

    private void OnDockedFleetsChanged(object sender, EventArgs e)
    {
        this.RefreshTargets();
    }

    #endregion
}
