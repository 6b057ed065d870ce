/*
 * Keeps a star system's orbiting siege power equal to the summed siege power of the fleets
 * contending it. It cancels the siege when no contender remains or when the system is lost. Load
 * subscribes to node docking, influence and docked-fleet changes and to the empire's diplomatic
 * ability changes. These handlers only set a dirty flag, and ClientUpdate does the work once per
 * update. Release unsubscribes and, after the base release, tells a surviving system that its
 * siege state changed, while finalize resets the siege power to zero.
 */
#region

using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

#endregion

public class SiegeStarSystemAction : StarSystemAction, ISerializable
{
    #region Constants
    public static readonly StaticString ActionDefinitionReference = "SiegeStarSystemAction";
    #endregion

    #region Fields
    private GameNode node;
    private DepartmentOfForeignAffairs departmentOfForeignAffairs;
    #endregion

    #region Constructors and Finalizers
    public SiegeStarSystemAction(ulong entityActionID, SiegeStarSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
    {
    }

    public SiegeStarSystemAction()
    {
    }
    #endregion

    #region IEntityAction Implementation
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
        // An element named NodePosition is skipped during serialization, and this action keeps
        // nothing for it.
        serializer.Skip("NodePosition");
    }
    #endregion

    #region Public Members
    public SiegeStarSystemActionDefinition SiegeStarSystemActionDefinition
    {
        get
        {
            return this.Definition as SiegeStarSystemActionDefinition;
        }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Set by the event handlers, then read and cleared in ClientUpdate, so several events within
    /// one update cause a single recompute.
    /// </summary>
    private bool Dirty { get; set; }
    #endregion

    #region IEntityAction Members
    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        this.node = this.ColonizedStarSystem.Node;
        this.node.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
        this.node.SystemWhichInfluencesChanged += Node_SystemWhichInfluencesChanged;
        this.node.DockedFleetsModified += this.Node_DockedFleetsModified;

        this.departmentOfForeignAffairs = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
        if (this.departmentOfForeignAffairs != null)
        {
            this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
        }

        // Effects are computed once during load, so the siege power is set before any change event
        // arrives.
        this.RefreshEffects();

        this.ColonizedStarSystem.OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
        return true;
    }

    public override void Release()
    {
        if (this.departmentOfForeignAffairs != null)
        {
            this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
            this.departmentOfForeignAffairs = null;
        }

        if (this.node != null)
        {
            this.node.DockedFleetsModified -= this.Node_DockedFleetsModified;
            this.node.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
            this.node.SystemWhichInfluencesChanged -= Node_SystemWhichInfluencesChanged;

            this.node = null;
        }

        ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystem;
        if (colonizedStarSystem != null)
        {
            colonizedStarSystem.OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
        }

        base.Release();
        // The notification comes after base.Release and only for a system that still exists.
        if (colonizedStarSystem != null && !colonizedStarSystem.Destroyed)
        {
            colonizedStarSystem.NotifyStarSystemSiegeStateChanged();
        }
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        this.ColonizedStarSystem.NotifyStarSystemSiegeStateChanged();

        IEventService eventService = Services.GetService<IEventService>();
        eventService.Notify(new EventSystemBesieged(this.ColonizedStarSystem.Empire, this.Initiator.GetEmpire(), this.ColonizedStarSystem));
    }

    protected override void ClientFinalize()
    {
        if (!this.ColonizedStarSystem.Destroyed)
        {
            // A destroyed system is left untouched. Otherwise its siege power goes back to zero
            // and the system refreshes.
            this.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OrbitingSiegePower, 0);
            this.ColonizedStarSystem.Refresh(false);
        }

        base.ClientFinalize();
    }

    protected override void ClientUpdate()
    {
        base.ClientUpdate();

        if (this.Dirty)
        {
            // The flag is cleared first. If no contender is found, the action cancels and the
            // effects are not refreshed.
            this.Dirty = false;
            if (!this.SiegeStarSystemActionDefinition.CanFindAnyContender(this.ColonizedStarSystem))
            {
                this.CancelAction(false);
                return;
            }

            this.RefreshEffects();
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// For example, two contending fleets with siege power 10 and 15 give an orbiting siege power
    /// of 25, after which the system is refreshed and notified of its siege state. With no
    /// contenders the value is 0.
    /// </summary>
    private void RefreshEffects()
    {
        float siegePowerSum = 0f;
        var contenders = this.SiegeStarSystemActionDefinition.GetContenders(this.ColonizedStarSystem);

        foreach (Fleet contender in contenders)
        {
            siegePowerSum += contender.GetPropertyValue(SimulationProperties.Fleet.SiegePower);
        }

        this.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OrbitingSiegePower, siegePowerSum);
        this.ColonizedStarSystem.Refresh(false);
        this.ColonizedStarSystem.NotifyStarSystemSiegeStateChanged();
    }
    #endregion

    #region Events
    private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        // Only the two attack abilities, against influenced or owned systems, mark the action
        // dirty. Changes to any other ability are ignored.
        if (e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.AttackInfluencedSystems && e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.AttackOwnedSystems)
        {
            return;
        }

        this.Dirty = true;
    }

    private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Node_DockedFleetsModified(object sender, System.EventArgs e)
    {
        this.Dirty = true;
    }

    private void Node_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs eventArgs)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // Any state other than Lost is ignored. A lost system cancels the siege at once, without
        // waiting for ClientUpdate.
        if (this.ColonizedStarSystem.State != StarSystemState.Lost)
        {
            return;
        }

        this.CancelAction(false);
    }
    #endregion
}
