/*
 * Implements the encounter entity interfaces on a MonoBehaviour, giving fixed answers for status,
 * tags, validity and alteration, and copying its pose from VisualTransform in Start and in every
 * Update. Entities form a tree through AddSubEntity, which sets the child's Parent to this entity.
 * GetFilteredParent walks up that tree. The two GetFilteredSubEntities methods walk down it,
 * choosing between direct filtering and recursion by comparing the requested type with this
 * entity's type or with its subEntityTypes list. Subclasses fill subEntityTypes in Awake and
 * override the pose query and Update. Awake must run before children are added, because it creates
 * the child list.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;
public class GalaxyEncounterEntity_Debug : MonoBehaviour, IGalaxyEncounterEntity, IEncounterEntity, IAlterable, IGalaxyTarget, ICameraTarget, IEncounterEntityWithPositionAtTime
{
    public event EventHandler MotionReseted;

    public GameEntityGUID EncounterEntityGUID { get; set; }

    public SimulationObject SimulationObject { get; set; }

    public EncounterEntityStatus Status
    {
        get
        {
            return EncounterEntityStatus.Alive;
        }
    }

    public virtual bool IsTrackedByDirector
    {
        get
        {
            return true;
        }
    }

    public virtual SquadronMetaFormation OwnedMetaFormation
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    public virtual TrajectoryBuilder Trajectory
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            // The context is built lazily on the first read after SimulationObject is set. A read
            // before that returns null, and the next read tries again.
            if (this.prerequisiteContext == null && this.SimulationObject != null)
            {
                this.prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(this.SimulationObject);
                // Registers the simulation object under the interpreter context name, so it can be
                // looked up by that name through this context.
                this.prerequisiteContext.Register(InterpreterContext.ContextName, this.SimulationObject);
            }
            return this.prerequisiteContext;
        }
    }

    public StaticString Name { get; set; }

    public EncounterEntityType Type
    {
        get
        {
            return this.type;
        }
        set
        {
            this.type = value;
        }
    }

    public IEncounterEntity Parent
    {
        get
        {
            return this.parent;
        }
        set
        {
            this.parent = value;
        }
    }

    public IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            // Walks by index and rereads Count at each step, so the sequence is lazy and follows
            // the list as it stands while it is being enumerated.
            int i = 0;
            while (i < this.subEntities.Count)
            {
                yield return this.subEntities[i];
                i++;
            }
            yield break;
        }
    }

    public List<IEncounterEntity> SubEntitiesList { get; private set; }

    public AlterationController AlterationController
    {
        get
        {
            return null;
        }
    }

    public Vector3 Position { get; set; }

    public Quaternion Rotation { get; set; }

    public bool CanOccludeCameraVision
    {
        get
        {
            return false;
        }
    }

    public Bounds LocalBounds { get; set; }

    public GameEntityGUID OcclusionGUID
    {
        get
        {
            return GameEntityGUID.Zero;
        }
    }

    public bool CanPositionBeAnticipatedByDirector
    {
        get
        {
            return true;
        }
    }

    public void SetUsedByDirector(bool used)
    {
    }

    public void AddIncomingStatus(double time, EncounterEntityStatus status)
    {
    }

    public void OnDestruction(double destructionDuration)
    {
    }

    public void OnDestructionComplete()
    {
    }

    public void OnEntityEnabled(bool enabled)
    {
    }

    public void OnUpdateSimulationProperty(StaticString propertyName, float newValue, float deltaValue)
    {
    }

    public void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
    {
    }

    public void OnTimeScaleChanged(float timeScaleFactor)
    {
    }

    public virtual void AddSubEntity(GalaxyEncounterEntity_Debug subEntity)
    {
        // The child gets this entity as Parent, so GetFilteredParent can climb back up. Adding the
        // same child twice lists it twice.
        this.subEntities.Add(subEntity);
        subEntity.Parent = this;
    }

    public virtual void RemoveSubEntity(GalaxyEncounterEntity_Debug subEntity)
    {
        // Parent is cleared only when the child was actually in the list, so removing an entity
        // that is not a child leaves its Parent untouched.
        if (this.subEntities.Remove(subEntity))
        {
            subEntity.Parent = null;
        }
    }

    public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
    {
        // Casting -1 sets every bit of the tag value, so the entity reports every tag for any time
        // and any reference entity.
        return (EncounterEntityTags)(-1);
    }

    public EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
    {
        return (EncounterEntityTags)(-1);
    }

    public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        // Climbs one level per call. It returns the parent if the parent's type, tags and
        // prerequisite context pass the filter; otherwise the parent continues the search. Returns
        // null once the root is passed without a match.
        if (this.Parent != null)
        {
            EncounterEntityTags entityTags = this.Parent.GetEntityTags(referenceEntity);
            if (filterDefinition.IsEntityValid(this.Parent.Type, entityTags, this.Parent.PrerequisiteContext))
            {
                return this.Parent;
            }
            return this.Parent.GetFilteredParent(filterDefinition, referenceEntity);
        }
        return null;
    }

    public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        // Relies on the order of EncounterEntityType values. If the requested type is the value
        // right after this entity's type, the given children are filtered directly. If it lies
        // further on, each child repeats the query on its own children. If it is this type or an
        // earlier one, nothing is yielded.
        if (filterDefinition == null || filterDefinition.EntityType == this.type + 1)
        {
            foreach (IEncounterEntity subEntity in this.GetFilteredSubEntitiesInternalAtTime(time, subEntities, filterDefinition, referenceEntity))
            {
                yield return subEntity;
            }
        }
        else if (filterDefinition.EntityType > this.type + 1)
        {
            foreach (IEncounterEntity subEntity in subEntities)
            {
                foreach (IEncounterEntity filteredSubEntity in subEntity.GetFilteredSubEntitiesAtTime(time, subEntity.SubEntities, filterDefinition, referenceEntity))
                {
                    yield return filteredSubEntity;
                }
            }
        }
        yield break;
    }

    public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        // Direct child types come from subEntityTypes, which subclasses fill in Awake. When none
        // are listed, the entity yields nothing, which also ends the recursion at leaves.
        if (this.subEntityTypes.Count == 0)
        {
            yield break;
        }
        // A requested type found among the direct child types is filtered on the given list. Any
        // other type is passed down, so each child checks it against its own child types.
        if (filterDefinition == null || this.subEntityTypes.Contains(filterDefinition.EntityType))
        {
            foreach (IEncounterEntity subEntity in this.GetFilteredSubEntitiesInternal(subEntities, filterDefinition, referenceEntity))
            {
                yield return subEntity;
            }
        }
        else
        {
            foreach (IEncounterEntity subEntity in subEntities)
            {
                foreach (IEncounterEntity filteredSubEntity in subEntity.GetFilteredSubEntities(subEntity.SubEntities, filterDefinition, referenceEntity))
                {
                    yield return filteredSubEntity;
                }
            }
        }
        yield break;
    }

    public void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
    {
    }

    public int GetSectionId(string sectionName)
    {
        return -2;
    }

    public IGalaxyModuleSection GetSection(int sectionId)
    {
        return null;
    }

    public Bounds GetInnerBounds(float time)
    {
        return this.innerBounds;
    }

    public Bounds GetOuterBounds(float time)
    {
        return this.outerBounds;
    }

    public Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime)
    {
        Quaternion quaternion;
        Vector3 translation;
        this.GetPositionAndRotationAtTime((double)absoluteTime, out translation, out quaternion, false, 0u);
        // Builds a transform matrix with unit scale from the pose at absoluteTime.
        Matrix4x4 result = Matrix4x4.TRS(translation, quaternion, new Vector3(1f, 1f, 1f));
        return result;
    }

    public int HxFxColliderIndex()
    {
        return 0;
    }

    public bool StillAlive(float time)
    {
        // Status is fixed to Alive, so this returns true for any time.
        return this.Status == EncounterEntityStatus.Alive;
    }

    public bool IsValid()
    {
        return true;
    }

    public bool IsValidAtTime(double time)
    {
        return true;
    }

    public virtual void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
    {
        // Returns the pose last copied from VisualTransform in Start or Update, whatever time is
        // asked for.
        position = this.Position;
        rotation = this.Rotation;
    }

    public void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
    {
        this.GetPositionAndRotationAtTime(time, out position, out rotation, false, 0u);
        // The offset is in the entity's local frame and is rotated into world space. With a 90
        // degree turn about Y, an offset of (0, 0, 1) adds (1, 0, 0) to the position.
        position += rotation * offset;
    }

    public virtual void PreUpdateEntity(double currentTime)
    {
    }

    public virtual void UpdateEntity(double currentTime)
    {
    }

    public virtual void UpdatePositionAndRotation(double currentTime)
    {
    }

    protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternalAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        // With a null filter, each child is yielded, followed by all of that child's descendants,
        // depth first, before moving on to the next child.
        if (filterDefinition == null)
        {
            foreach (IEncounterEntity subEntity in subEntities)
            {
                yield return subEntity;
                foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntitiesAtTime(time, subEntity.SubEntities, filterDefinition, referenceEntity))
                {
                    yield return subSubEntity;
                }
            }
        }
        else
        {
            // With a filter, only the given children are tested, each using its tags at the
            // requested time. Deeper entities are not visited here.
            foreach (IEncounterEntity subEntity in subEntities)
            {
                EncounterEntityTags subEntityTags = subEntity.GetEntityTagsAtTime(time, referenceEntity);
                if (filterDefinition.IsEntityValid(subEntity.Type, subEntityTags, subEntity.PrerequisiteContext))
                {
                    yield return subEntity;
                }
            }
        }
        yield break;
    }

    protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternal(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (filterDefinition == null)
        {
            foreach (IEncounterEntity subEntity in subEntities)
            {
                yield return subEntity;
                foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntities(subEntity.SubEntities, filterDefinition, referenceEntity))
                {
                    yield return subSubEntity;
                }
            }
        }
        else
        {
            foreach (IEncounterEntity subEntity in subEntities)
            {
                // Same test as the timed variant, but the tags are read without a time.
                EncounterEntityTags subEntityTags = subEntity.GetEntityTags(referenceEntity);
                if (filterDefinition.IsEntityValid(subEntity.Type, subEntityTags, subEntity.PrerequisiteContext))
                {
                    yield return subEntity;
                }
            }
        }
        yield break;
    }

    protected virtual void Awake()
    {
        // Creates the child list here, so AddSubEntity and the SubEntities enumeration need Awake
        // to have run first. Any serialized list is replaced.
        this.subEntities = new List<GalaxyEncounterEntity_Debug>();
    }

    protected void Start()
    {
        // Start and Update copy the pose from VisualTransform, so the scene object drives this
        // entity. Subclasses that move themselves override Update to write in the other direction.
        this.Position = this.VisualTransform.position;
        this.Rotation = this.VisualTransform.rotation;
    }

    protected virtual void Update()
    {
        this.Position = this.VisualTransform.position;
        this.Rotation = this.VisualTransform.rotation;
    }

    public Transform VisualTransform;

    [SerializeField]
    protected EncounterEntityType type;

    [SerializeField]
    protected IEncounterEntity parent;

    [SerializeField]
    protected List<GalaxyEncounterEntity_Debug> subEntities;

    /// <summary>
    /// Types allowed as direct children, read by GetFilteredSubEntities. This list is empty in this
    /// class.
    /// </summary>
    protected List<EncounterEntityType> subEntityTypes = new List<EncounterEntityType>();

    protected PrerequisiteContext prerequisiteContext;

    /// <summary>
    /// Zero-size boxes at the origin, returned by the bounds getters for any time.
    /// </summary>
    private Bounds innerBounds = new Bounds(Vector3.zero, Vector3.zero);

    private Bounds outerBounds = new Bounds(Vector3.zero, Vector3.zero);
}
