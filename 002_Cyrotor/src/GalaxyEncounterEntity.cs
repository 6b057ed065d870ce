/*
 * Base view for encounter entities. It wraps a simulation EncounterEntity supplied by the subclass
 * and forwards status, name, type, tags and filtering to it, with defaults when that entity is
 * null. A time-sorted list of scheduled statuses lets callers ask about an entity's state at a
 * later time. UpdateEntity copies the transform into Position and Rotation, then updates
 * alterations, the owned meta formation and any ongoing destruction. It raises events for
 * destruction, damage, property changes and motion resets, and it implements IGalaxyTarget from
 * bounds and a collider index captured by InitGalaxyTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class GalaxyEncounterEntity : Cyrotor.Unity.Framework.Behaviour, IGalaxyEncounterEntity, IEncounterEntityGroup, IEncounterEntity, IAlterable, IGalaxyTarget, ICameraTarget, IEncounterEntityWithPositionAtTime
{
    /// <summary>
    /// Orders by Time only; two statuses at the same time compare equal.
    /// </summary>
    public struct IncomingStatus : IComparable<IncomingStatus>
    {
        public double Time;

        public EncounterEntityStatus Status;

        public IncomingStatus(double time, EncounterEntityStatus status)
        {
            Time = time;
            Status = status;
        }

        public int CompareTo(IncomingStatus other)
        {
            return Time.CompareTo(other.Time);
        }
    }

    public static readonly StaticString DisabledStatusDescriptorName = "EncounterEntityStatusDisabled";

    protected bool isUsedByDirector;

    /// <summary>
    /// Kept in ascending Time order by AddIncomingStatus and read in that order by GetStatusAtTime.
    /// </summary>
    protected List<IncomingStatus> incomingStatuses = new List<IncomingStatus>();

    private Bounds innerBounds;

    private Bounds outerBounds;

    /// <summary>
    /// Stays 0 until InitGalaxyTarget polls a positive value; Release sets it to -1.
    /// </summary>
    private int hxFxColliderIndex;

    private Transform colliderTransform;

    protected Transform myTransform;

    public virtual bool IsTrackedByDirector => true;

    public virtual bool CanPositionBeAnticipatedByDirector => true;

    public abstract EncounterEntity EncounterEntity { get; }

    public bool HasBeenDestroyed { get; protected set; }

    public bool IsBeingDestroyed { get; protected set; }

    public GameEntityGUID EncounterEntityGUID { get; protected set; }

    public virtual Vector3 Position { get; set; }

    public virtual Quaternion Rotation { get; set; }

    public virtual bool CanOccludeCameraVision => false;

    public Bounds LocalBounds { get; protected set; }

    public virtual GameEntityGUID OcclusionGUID => EncounterEntityGUID;

    public AlterationController AlterationController { get; protected set; }

    /// <summary>
    /// Reports Alive when no simulation entity is bound.
    /// </summary>
    public EncounterEntityStatus Status => EncounterEntity?.Status ?? EncounterEntityStatus.Alive;

    public SimulationObject SimulationObject => EncounterEntity?.SimulationObject;

    public PrerequisiteContext PrerequisiteContext => EncounterEntity?.PrerequisiteContext;

    public virtual IEncounterEntity Parent => null;

    public virtual IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            yield break;
        }
    }

    public List<IEncounterEntity> SubEntitiesList { get; private set; }

    public virtual StaticString Name => EncounterEntity?.Name;

    public virtual EncounterEntityType Type => EncounterEntity?.Type ?? EncounterEntityType.Undefined;

    public GameEntityGUID GroupEncounterGUID => EncounterEntity?.GroupEncounterGUID ?? GameEntityGUID.Zero;

    public virtual SquadronMetaFormation OwnedMetaFormation { get; set; }

    public event EventHandler DestructionComplete;

    public event EventHandler Destruction;

    public event EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs> SimulationPropertyChanged;

    public event EventHandler<GalaxyEncounterEntityDamagedEventArgs> DamageReceived;

    public event EventHandler MotionReseted;

    public void AddIncomingStatus(double time, EncounterEntityStatus status)
    {
        incomingStatuses.Add(new IncomingStatus(time, status));
        // Re-sorts after each add. List.Sort is not stable, so two statuses with the same time may
        // end up in either order.
        incomingStatuses.Sort();
    }

    public virtual void SetUsedByDirector(bool used)
    {
        isUsedByDirector = used;
    }

    public bool IsValid()
    {
        return Status == EncounterEntityStatus.Alive;
    }

    public bool IsValidAtTime(double time)
    {
        return GetStatusAtTime(time) == EncounterEntityStatus.Alive;
    }

    public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
    {
        EncounterEntityTags none = EncounterEntityTags.None;
        // Alive and Deactivated map to their own tags; every other status counts as Destroyed.
        switch (GetStatusAtTime(time))
        {
            case EncounterEntityStatus.Alive:
                none |= EncounterEntityTags.Alive;
                break;
            case EncounterEntityStatus.Deactivated:
                none |= EncounterEntityTags.Deactivated;
                break;
            default:
                none |= EncounterEntityTags.Destroyed;
                break;
        }

        none |= EncounterEntity.GetEntityTags(referenceEntity);
        return none;
    }

    /// <summary>
    /// The base ignores time and returns the cached Position and Rotation; subclasses can override
    /// to predict.
    /// </summary>
    public virtual void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u)
    {
        position = Position;
        rotation = Rotation;
    }

    public virtual void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
    {
        GetPositionAndRotationAtTime(time, out position, out rotation);
        // The offset is in local space: with a 90° yaw, an offset of (0,0,1) adds (1,0,0) to the
        // position.
        position += rotation * offset;
    }

    public EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
    {
        if (EncounterEntity != null)
        {
            return global::EncounterEntity.GetEntityTags(EncounterEntity, referenceEntity);
        }

        return EncounterEntityTags.None;
    }

    /// <summary>
    /// Walks up the parent chain and returns the first parent that passes the filter, or null when
    /// none does.
    /// </summary>
    public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (Parent != null)
        {
            EncounterEntityTags entityTags = global::EncounterEntity.GetEntityTags(Parent, referenceEntity);
            if (filterDefinition.IsEntityValid(Parent.Type, entityTags, Parent.PrerequisiteContext))
            {
                return Parent;
            }

            return Parent.GetFilteredParent(filterDefinition, referenceEntity);
        }

        return null;
    }

    /// <summary>
    /// Lazy: nothing runs until enumerated, and the sequence is empty when no entity is bound.
    /// </summary>
    public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (EncounterEntity != null)
        {
            foreach (IEncounterEntity item in EncounterEntity.GetFilteredSubEntitiesAtTime(time, subEntities, filterDefinition, referenceEntity))
            {
                yield return item;
            }
        }
    }

    public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (EncounterEntity != null)
        {
            foreach (IEncounterEntity item in EncounterEntity.GetFilteredSubEntities(subEntities, filterDefinition, referenceEntity))
            {
                yield return item;
            }
        }
    }

    public void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
    {
        if (EncounterEntity != null)
        {
            EncounterEntity.GetFilteredSubEntities(subEntities, filterDefinition, referenceEntity, ref result);
        }
    }

    public void OnMotionReseted()
    {
        if (this.MotionReseted != null)
        {
            this.MotionReseted(this, null);
        }
    }

    public virtual void OnDestruction(double destructionDuration)
    {
        IsBeingDestroyed = true;
        if (this.Destruction != null)
        {
            this.Destruction(this, new EventArgs());
        }
    }

    public virtual void OnDestructionComplete()
    {
        HasBeenDestroyed = true;
        if (this.DestructionComplete != null)
        {
            this.DestructionComplete(this, new EventArgs());
        }
    }

    public virtual void OnEntityEnabled(bool enabled)
    {
    }

    public virtual void OnUpdateSimulationProperty(StaticString propertyName, float newValue, float deltaValue)
    {
        if (this.SimulationPropertyChanged != null)
        {
            this.SimulationPropertyChanged(this, new GalaxyEncounterEntitySimulationPropertyChangedEventArgs(this, propertyName, newValue, deltaValue));
        }
    }

    public virtual void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
    {
        // Health change is turned into damage by negation, so a delta of -20 reports 20 damage.
        OnDamageReceived(-deltaHealth);
    }

    public virtual void OnDamageReceived(float damageValue)
    {
        if (this.DamageReceived != null)
        {
            this.DamageReceived(this, new GalaxyEncounterEntityDamagedEventArgs(this, damageValue));
        }
    }

    public virtual void OnTimeScaleChanged(float timeScaleFactor)
    {
        if (AlterationController != null)
        {
            AlterationController.DeltaTimeScaleFactor = timeScaleFactor;
        }
    }

    /// <summary>
    /// Subclasses call this first and then clear their own references.
    /// </summary>
    public virtual void Release()
    {
        if (AlterationController != null)
        {
            AlterationController.Release();
            AlterationController = null;
        }

        IGalaxyTargetRelease();
    }

    public virtual void PreUpdateEntity(double currentTime)
    {
    }

    public virtual void UpdateEntity(double currentTime)
    {
        // Order: transform sync, then alterations, then meta formation, and destruction updates
        // only while IsBeingDestroyed is set.
        UpdatePositionAndRotation(currentTime);
        if (AlterationController != null)
        {
            AlterationController.Update();
        }

        UpdateOwnedMetaFormation();
        if (IsBeingDestroyed)
        {
            UpdateDestruction();
        }
    }

    public virtual void UpdatePositionAndRotation(double currentTime)
    {
        // Does nothing before Awake has cached myTransform.
        if (myTransform != null)
        {
            Position = myTransform.position;
            Rotation = myTransform.rotation;
        }
    }

    protected IEnumerator BuildAlterationController()
    {
        // The controller exists before BuildAlterations so subclass overrides can add to it, and
        // its Ignite is then yielded.
        AlterationController = new AlterationController(this);
        BuildAlterations();
        yield return AlterationController.Ignite();
    }

    protected virtual void BuildAlterations()
    {
    }

    protected override void Awake()
    {
        // Subclasses that override Awake call this first, as GalaxyEncounterArena does.
        myTransform = base.transform;
    }

    protected virtual void UpdateOwnedMetaFormation()
    {
        if (OwnedMetaFormation != null)
        {
            OwnedMetaFormation.Update();
        }
    }

    protected virtual void UpdateDestruction()
    {
    }

    /// <summary>
    /// Starts from the current status and applies scheduled statuses in time order up to the
    /// queried time. For example, with entries (5, Deactivated) and (8, X), time 4 gives the
    /// current status, 6 gives Deactivated and 9 gives X.
    /// </summary>
    protected EncounterEntityStatus GetStatusAtTime(double time)
    {
        EncounterEntityStatus result = Status;
        for (int i = 0; i < incomingStatuses.Count && incomingStatuses[i].Time <= time; i++)
        {
            result = incomingStatuses[i].Status;
        }

        return result;
    }

    Bounds IGalaxyTarget.GetInnerBounds(float time)
    {
        return innerBounds;
    }

    Bounds IGalaxyTarget.GetOuterBounds(float time)
    {
        return outerBounds;
    }

    int IGalaxyTarget.GetSectionId(string sectionName)
    {
        // Fixed sentinel -2; GetSection likewise always returns null.
        return -2;
    }

    IGalaxyModuleSection IGalaxyTarget.GetSection(int sectionId)
    {
        return null;
    }

    Matrix4x4 IGalaxyTarget.GetPredictedPositionInfo(float absoluteTime, float relativeTime)
    {
        // Combines the collider's transform relative to the root with the root's pose at
        // absoluteTime. colliderTransform must have been set by InitGalaxyTarget, because Release
        // clears it.
        Matrix4x4 matrix4x = myTransform.worldToLocalMatrix * colliderTransform.localToWorldMatrix;
        GetPositionAndRotationAtTime(absoluteTime, out var position, out var rotation);
        Matrix4x4 matrix4x2 = Matrix4x4.TRS(position, rotation, new Vector3(1f, 1f, 1f));
        return matrix4x2 * matrix4x;
    }

    int IGalaxyTarget.HxFxColliderIndex()
    {
        return hxFxColliderIndex;
    }

    bool IGalaxyTarget.StillAlive(float time)
    {
        // Always reports alive, whatever the time.
        return true;
    }

    /// <summary>
    /// Bounds are sampled once at time 0. The index is polled once per frame until it turns
    /// positive, and the loop never ends if it stays at or below 0.
    /// </summary>
    protected IEnumerator InitGalaxyTarget()
    {
        GalaxyTarget componentInChildren = GetComponentInChildren<GalaxyTarget>();
        IGalaxyTarget galaxyTarget = componentInChildren;
        if (galaxyTarget != null)
        {
            colliderTransform = componentInChildren.transform;
            innerBounds = galaxyTarget.GetInnerBounds(0f);
            outerBounds = galaxyTarget.GetOuterBounds(0f);
            while (hxFxColliderIndex <= 0)
            {
                hxFxColliderIndex = galaxyTarget.HxFxColliderIndex();
                yield return null;
            }
        }
        else
        {
            global::Cyrotor.Diagnostics.LogWarning("GalaxyTarget component not found in {0}", Name);
        }
    }

    private void IGalaxyTargetRelease()
    {
        // Bounds are kept; only the collider reference and index are reset, and the index becomes
        // -1.
        colliderTransform = null;
        hxFxColliderIndex = -1;
    }
}

/// <summary>
/// Event data for DamageReceived, carrying the entity and the damage amount, which is positive for
/// a health loss.
/// </summary>
public class GalaxyEncounterEntityDamagedEventArgs : EventArgs
{
    public GalaxyEncounterEntity Entity { get; private set; }

    public float DamageValue { get; private set; }

    public GalaxyEncounterEntityDamagedEventArgs(GalaxyEncounterEntity entity, float damageValue)
    {
        Entity = entity;
        DamageValue = damageValue;
    }
}
