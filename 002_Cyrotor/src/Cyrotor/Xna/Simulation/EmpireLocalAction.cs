/*
 * Ties an empire's action to one game node and keeps a set of fleet alterations on that empire's
 * own docked fleets while the action runs. After the base Load resolves the initiator, Load
 * subscribes to the node's docked-entity and colonization events and to each own fleet's Refreshed
 * event. It then alters every fleet that passes the context's contender check. Arrivals,
 * departures and refreshes then add or remove alterations one fleet at a time. Whenever no
 * non-empty contender fleet remains, the action cancels itself without refund. Release undoes
 * every alteration and subscription before handing off to the base release.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Cyrotor.Xna.Simulation
{
  using Game = global::Game;
  public abstract class EmpireLocalAction : EmpireAction, ISerializable
  {
    /// <summary>
    /// Re-entry guard: holds the GUID of the fleet whose Refreshed handler is running, and is reset
    /// once that handler finishes.
    /// </summary>
    private GameEntityGUID refreshedFleetGUID;
    /// <summary>
    /// Fleets that currently carry this action's FleetEntityAlterations; it prevents applying them
    /// twice and lets Release undo them all.
    /// </summary>
    private List<Fleet> alteredFleets = new List<Fleet>();
    /// <summary>
    /// Own-empire fleets whose Refreshed event this action subscribed to, contender or not, so
    /// Release can unsubscribe each one.
    /// </summary>
    private List<Fleet> fleets = new List<Fleet>();

    public EmpireLocalAction(ulong entityActionID, EmpireLocalActionDefinition definition, Empire initiator, EntityActionContext_InitiatedAction context)
      : base(entityActionID, definition, initiator, context)
    {
    }

    protected EmpireLocalAction()
    {
    }

    /// <summary>
    /// Opts in to attribute and element serialization, unlike the base EntityAction, which returns
    /// true.
    /// </summary>
    public override bool SkipSerialization
    {
      get
      {
        return false;
      }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// Only subclasses can set this, and it must be set before Load, which asserts it and
    /// subscribes to its events.
    /// </summary>
    public GameNode GameNode { get; protected set; }

    public StarSystemNode StarSystemNode
    {
      get
      {
        return this.GameNode as StarSystemNode;
      }
    }

    public EmpireLocalActionDefinition EmpireLocalActionDefinition
    {
      get
      {
        return this.Definition as EmpireLocalActionDefinition;
      }
    }

    public EntityActionContext_InitiatedAction Context_InitiatedAction
    {
      get
      {
        return this.Context as EntityActionContext_InitiatedAction;
      }
    }

    /// <summary>
    /// Yields the node's docked fleets that belong to this empire, are not destroyed and pass the
    /// context's contender check. It is evaluated afresh on each enumeration and yields nothing
    /// when GameNode is null.
    /// </summary>
    public IEnumerable<Fleet> Fleets
    {
      get
      {
        if (this.GameNode == null)
          yield break;
        ReadOnlyCollection<Fleet> fleets = this.GameNode.DockedEntities;
        for (int i = 0; i < fleets.Count; ++i)
        {
          if (!fleets[i].Destroyed && fleets[i].Empire == this.Empire && this.Context_InitiatedAction.InitiateActionDefinition.CheckContender(fleets[i]))
            yield return fleets[i];
        }
      }
    }

    /// <summary>
    /// True as soon as one fleet from Fleets is non-empty; false when the node has no contender
    /// fleets or only empty ones.
    /// </summary>
    protected bool HasValidFleets
    {
      get
      {
        foreach (Fleet fleet in this.Fleets)
        {
          if (!fleet.Destroyed && !fleet.IsEmpty)
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// At each client turn end, an action left without a non-empty contender fleet cancels itself
    /// without refund.
    /// </summary>
    public override void ClientEndTurn()
    {
      base.ClientEndTurn();
      if (this.HasValidFleets)
        return;
      this.CancelAction(false);
    }

    /// <summary>
    /// The base Load runs first because it resolves the initiator, and Empire, Fleets and the
    /// contender check all depend on it. Contenders are altered at once, while every own-empire
    /// fleet, contender or not, is watched for Refreshed so it can gain or lose alterations later.
    /// </summary>
    public override bool Load()
    {
      if (!base.Load())
        return false;
      Game.AssertNotNull((object) this.GameNode);
      this.GameNode.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
      if (this.StarSystemNode != null)
        this.StarSystemNode.OnColonizationChanged += new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNode_OnColonizationChanged);
      foreach (Fleet fleet in this.Fleets)
        this.ApplyAlterationsOnFleet(fleet);
      ReadOnlyCollection<Fleet> fleets = this.GameNode.DockedEntities;
      for (int index = 0; index < fleets.Count; ++index)
      {
        if (fleets[index].Empire == this.Empire)
        {
          this.fleets.Add(fleets[index]);
          fleets[index].Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
        }
      }
      return true;
    }

    /// <summary>
    /// Undoes what Load and the handlers set up before the base release clears Definition, which
    /// RemoveAlterationsFromFleet reads through EmpireLocalActionDefinition.
    /// </summary>
    public override void Release()
    {
      if (this.GameNode != null)
        this.GameNode.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
      if (this.StarSystemNode != null)
        this.StarSystemNode.OnColonizationChanged -= new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNode_OnColonizationChanged);
      // Walks backwards because RemoveAlterationsFromFleet also removes the fleet from
      // alteredFleets.
      for (int index = this.alteredFleets.Count - 1; index >= 0; --index)
      {
        Fleet alteredFleet = this.alteredFleets[index];
        this.RemoveAlterationsFromFleet(alteredFleet);
      }
      this.alteredFleets.Clear();
      for (int index = 0; index < this.fleets.Count; ++index)
        this.fleets[index].Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
      this.fleets.Clear();
      base.Release();
    }

    protected virtual void StarSystemNode_OnColonizationChanged(object sender)
    {
    }

    /// <summary>
    /// Handles an own-empire fleet entering orbit: it alters the fleet if it is a contender not yet
    /// altered, and watches it for Refreshed either way. Fleets of other empires are ignored.
    /// </summary>
    protected virtual void OnFleetArrived(Fleet fleet)
    {
      if (fleet.Empire != this.Empire)
        return;
      if (!this.alteredFleets.Contains(fleet) && this.Context_InitiatedAction.InitiateActionDefinition.CheckContender(fleet))
        this.ApplyAlterationsOnFleet(fleet);
      this.fleets.Add(fleet);
      fleet.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
    }

    /// <summary>
    /// Handles a fleet that left or was destroyed. It stops watching the fleet if it was watched,
    /// strips its alterations, and cancels without refund when no non-empty contender remains.
    /// </summary>
    protected virtual void OnFleetLeft(Fleet fleet)
    {
      if (this.fleets.Remove(fleet))
        fleet.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
      if (this.alteredFleets.Contains(fleet))
        this.RemoveAlterationsFromFleet(fleet);
      if (this.HasValidFleets)
        return;
      this.CancelAction(false);
    }

    /// <summary>
    /// The fleet is recorded before any alteration is applied. The flag passed to ApplyAlteration
    /// is true only for the last alteration of each list, and the fleet is refreshed once at the
    /// end.
    /// </summary>
    private void ApplyAlterationsOnFleet(Fleet fleet)
    {
      this.alteredFleets.Add(fleet);
      for (int alterationListIndex = 0; alterationListIndex < this.EmpireLocalActionDefinition.FleetEntityAlterations.Length; ++alterationListIndex)
      {
        EntityAlterationListDefinition alterationListDefinition = this.EmpireLocalActionDefinition.FleetEntityAlterations[alterationListIndex];
        Game.AssertNotNull((object) alterationListDefinition);
        if (alterationListDefinition.AlterationDefinitions != null && alterationListDefinition.AlterationDefinitions.Length != 0)
        {
          for (int alterationIndex = 0; alterationIndex < alterationListDefinition.AlterationDefinitions.Length; ++alterationIndex)
          {
            EntityAlterationDefinition alterationDefinition = alterationListDefinition.AlterationDefinitions[alterationIndex];
            Game.AssertNotNull((object) alterationDefinition);
            alterationDefinition.ApplyAlteration(fleet, alterationIndex == alterationListDefinition.AlterationDefinitions.Length - 1);
          }
        }
      }
      fleet.Refresh(false);
    }

    /// <summary>
    /// A destroyed fleet is neither altered back nor refreshed, but it is still dropped from
    /// alteredFleets so it is not processed again.
    /// </summary>
    private void RemoveAlterationsFromFleet(Fleet fleet)
    {
      if (!fleet.Destroyed)
      {
        for (int alterationListIndex = 0; alterationListIndex < this.EmpireLocalActionDefinition.FleetEntityAlterations.Length; ++alterationListIndex)
        {
          EntityAlterationListDefinition alterationListDefinition = this.EmpireLocalActionDefinition.FleetEntityAlterations[alterationListIndex];
          Game.AssertNotNull((object) alterationListDefinition);
          if (alterationListDefinition.AlterationDefinitions != null && alterationListDefinition.AlterationDefinitions.Length != 0)
          {
            for (int alterationIndex = 0; alterationIndex < alterationListDefinition.AlterationDefinitions.Length; ++alterationIndex)
            {
              EntityAlterationDefinition alterationDefinition = alterationListDefinition.AlterationDefinitions[alterationIndex];
              Game.AssertNotNull((object) alterationDefinition);
              alterationDefinition.RemoveAlteration(fleet, false);
            }
          }
        }
        fleet.Refresh(false);
      }
      this.alteredFleets.Remove(fleet);
    }

    /// <summary>
    /// Arrival versus departure is decided by the fleet's own state, not by e.Action: a fleet that
    /// is in orbit and not destroyed counts as arrived. A null Context means the action was already
    /// released, so the event is ignored.
    /// </summary>
    private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
      if (this.Context == null)
        return;
      Fleet element = e.Element as Fleet;
      Game.AssertNotNull((object) element);
      if (element.Position.IsInOrbit && !element.Destroyed)
        this.OnFleetArrived(element);
      else
        this.OnFleetLeft(element);
    }

    /// <summary>
    /// Re-checks a watched fleet after its properties change, but only while the action is in Main.
    /// A fleet that became a contender is altered. An altered fleet that stopped being one is
    /// stripped, and the action cancels if no non-empty contender is left.
    /// </summary>
    private void Fleet_Refreshed(object sender)
    {
      if (this.State != EntityActionState.Main)
        return;
      Fleet fleet = sender as Fleet;
      Game.AssertNotNull((object) fleet);
      // If the Refresh inside ApplyAlterationsOnFleet or RemoveAlterationsFromFleet raises
      // Refreshed again for this fleet, this check returns before the work is done twice.
      if (fleet.GUID == this.refreshedFleetGUID)
        return;
      this.refreshedFleetGUID = fleet.GUID;
      if (!this.alteredFleets.Contains(fleet))
      {
        if (this.Context_InitiatedAction.InitiateActionDefinition.CheckContender(fleet))
          this.ApplyAlterationsOnFleet(fleet);
      }
      else if (!this.Context_InitiatedAction.InitiateActionDefinition.CheckContender(fleet))
      {
        this.RemoveAlterationsFromFleet(fleet);
        if (!this.HasValidFleets)
          this.CancelAction(false);
      }
      this.refreshedFleetGUID = GameEntityGUID.Zero;
    }
  }
}
