/*
 * Base encounter entity that wraps a simulation object, tracks a status and a parent, and computes
 * tags that describe how an entity relates to a reference entity. Derived constructors call
 * BuildSimulationObject, which adds the default descriptor and stores a flat backup copy.
 * RestoreToInitialState later rolls the live object back to that copy and reapplies the first
 * recorded status. Filtering can go up through GetFilteredParent or down the sub-entity tree; both
 * pair GetEntityTags with a filter definition's IsEntityValid.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class EncounterEntity : SimulationObjectWrapper, IEncounterEntity, IEncounterEntityGroup {

	public delegate void StatusChangedDelegate(EncounterEntity entity);

	/// <summary>
	/// Raised only by SetStatus; assigning Status directly does not raise it.
	/// </summary>
	public event EncounterEntity.StatusChangedDelegate OnStatusChanged;

	public EncounterEntity(GameEntityGUID encounterEntityGUID, IEncounterEntity parent) {
		this.EncounterEntityGUID = encounterEntityGUID;
		// This is the first assignment, so Alive also becomes the initial status that
		// RestoreToInitialState reapplies.
		this.Status = EncounterEntityStatus.Alive;
		this.Parent = parent;
		this.SubEntitiesList = new List<IEncounterEntity>();
	}

	public GameEntityGUID EncounterEntityGUID { get; private set; }

	public GameEntityGUID GroupEncounterGUID { get; protected set; }

	public EncounterEntityStatus Status {
		get {
			return this.status;
		}
		// Only the first value assigned is recorded as the initial status. Later assignments
		// change only the current status and raise no event.
		protected set {
			this.status = value;
			if (this.initialStatus == EncounterEntityStatus.Unset) {
				this.initialStatus = this.status;
			}
		}
	}

	public virtual EncounterEntityType Type {
		get {
			return EncounterEntityType.Undefined;
		}
	}

	public virtual EncounterEntityType SubEntityType {
		get {
			return EncounterEntityType.Undefined;
		}
	}

	public virtual Cyrotor.StaticString SimulationObjectDefaultDescriptor {
		get {
			return null;
		}
	}

	/// <summary>
	/// Created lazily on first read once a simulation object exists, registering that object under
	/// the interpreter context name. Before BuildSimulationObject runs it returns null, and the
	/// filter's prerequisite check treats a null context as passing.
	/// </summary>
	public PrerequisiteContext PrerequisiteContext {
		get {
			if (this.prerequisiteContext == null && this.SimulationObject != null) {
				this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);
				this.prerequisiteContext.Register(InterpreterContext.ContextName, this.SimulationObject);
			}
			return this.prerequisiteContext;
		}
	}

	public IEncounterEntity Parent { get; protected set; }

	/// <summary>
	/// Yields nothing by default; derived types with children override this together with
	/// SubEntityType.
	/// </summary>
	public virtual IEnumerable<IEncounterEntity> SubEntities {
		get {
			yield break;
		}
	}

	/// <summary>
	/// Starts empty; it is the list walked by the ref-result overload of GetFilteredSubEntities.
	/// </summary>
	public List<IEncounterEntity> SubEntitiesList {
		get;
		private set;
	}

	SimulationObject IEncounterEntity.SimulationObject {
		get {
			return this.SimulationObject;
		}
	}

	public virtual SquadronMetaFormation OwnedMetaFormation {
		get;
		set;
	}

	/// <summary>
	/// Adds exactly one status tag, then ORs in the entity's own relational tags. Any other status,
	/// including Unset, maps to Inactive. Example: an alive entity checked against itself in its
	/// own group gets Alive | Me | SameGroup.
	/// </summary>
	public static EncounterEntityTags GetEntityTags(IEncounterEntity entity, IEncounterEntity referenceEntity) {
		EncounterEntityTags tags = EncounterEntityTags.None;
		if (entity.Status == EncounterEntityStatus.Alive) {
			tags |= EncounterEntityTags.Alive;
		} else if (entity.Status == EncounterEntityStatus.Deactivated) {
			tags |= EncounterEntityTags.Deactivated;
		} else if (entity.Status == EncounterEntityStatus.Destroyed) {
			tags |= EncounterEntityTags.Destroyed;
		} else {
			tags |= EncounterEntityTags.Inactive;
		}

		tags |= entity.GetEntityTags(referenceEntity);
		return tags;
	}

	/// <summary>
	/// If this object's tags do not contain the target's tags, it logs a warning and changes
	/// nothing. Otherwise, for properties coming from sealed descriptors, it writes this object's
	/// current value into the target's base value, then refreshes the target once.
	/// </summary>
	public virtual void ApplySimulationChanges(SimulationObjectWrapper target) {
		if (!this.SimulationObject.Tags.Contains(target.SimulationObject.Tags)) {
			Encounter.LogWarning("The simulation object '{0}' is not compatible with the simulation object '{1}'", new object[] { target.Name, this.SimulationObject.Name });
			return;
		}

		for (int i = 0; i < this.SimulationObject.Properties.Count; i++) {
			SimulationProperty simulationProperty = this.SimulationObject.Properties[i];
			if (simulationProperty != null && simulationProperty.PropertyDescriptor.IsSealed) {
				target.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.Value);
			}
		}
		target.Refresh(false);
	}

	/// <summary>
	/// Rolls the simulation object back to the backup taken in BuildSimulationObject. Descriptors
	/// added since the backup are removed, but descriptors removed since then are not re-added.
	/// Base values that differ from the backup are reset, and the initial status is reapplied
	/// through SetStatus, so OnStatusChanged fires.
	/// </summary>
	public void RestoreToInitialState() {
		if (this.initialSimulationObject == null) {
			Diagnostics.LogError("EncounterEntity '{0} #{1}' cannot be restore without a backup simulation object", new object[] { this.Name, this.EncounterEntityGUID });
			return;
		}
		if (this.initialStatus == EncounterEntityStatus.Unset) {
			Diagnostics.LogWarning("EncounterEntity '{0} #{1}' initial status is unset", new object[] { this.Name, this.EncounterEntityGUID });
			this.initialStatus = EncounterEntityStatus.Alive;
		}
		// The loop walks backwards so that indices not yet visited stay valid if a removal shrinks
		// the tag array.
		for (int tagIndex = SimulationObject.Tags.Length - 1; tagIndex > 0; tagIndex--) {
			StaticString tagName = SimulationObject.Tags[tagIndex];
			if (!this.initialSimulationObject.Tags.Contains(tagName)) {
				SimulationObject.RemoveDescriptorByName(tagName);
			}
		}

		SimulationObject.Refresh();

		// Compares base values rather than computed values, and writes only the ones that differ.
		for (int propertyIndex = 0; propertyIndex < this.initialSimulationObject.Properties.Count; propertyIndex++) {
			SimulationProperty simulationProperty = this.initialSimulationObject.Properties[propertyIndex];
			float propertyBaseValue = this.SimulationObject.GetPropertyBaseValue(simulationProperty.Name);
			if (propertyBaseValue != simulationProperty.BaseValue) {
				this.SimulationObject.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.BaseValue);
			}
		}
		SimulationObject.Refresh();
		this.SetStatus(this.initialStatus);
	}

	public void SetStatus(EncounterEntityStatus status) {
		this.Status = status;
		if (OnStatusChanged != null)
		{
			OnStatusChanged(this);
		}
	}


	/// <summary>
	/// Refreshes this entity and then its parent, when the parent is an EncounterEntity, so the
	/// parent's simulation object is recomputed with the new value.
	/// </summary>
	public virtual void SetPropertyBaseValue(StaticString propertyName, float newValue, float deltaValue, double reportTime) {
		this.SetPropertyBaseValue(propertyName, newValue);
		this.Refresh(false);
		if (this.Parent != null && this.Parent is EncounterEntity) {
			var entity = this.Parent as EncounterEntity;
			entity.Refresh(false);
		}
	}

	/// <summary>
	/// Returns 0 when there is no backup yet. Otherwise it reads the computed value from the
	/// backup, not the base value.
	/// </summary>
	public float GetInitialPropertyValue(StaticString propertyName) {
		if (this.initialSimulationObject == null) {
			return 0.0f;
		}
		return this.initialSimulationObject.GetPropertyValue(propertyName);
	}

	public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity) {
		return EncounterEntity.GetEntityTags(this, referenceEntity);
	}

	/// <summary>
	/// With a null reference entity the result is None. Me or Other comes from comparing entity
	/// GUIDs. SameGroup or OtherGroup is added only when the reference implements
	/// IEncounterEntityGroup. Example: another flotilla of the same group yields Other | SameGroup.
	/// </summary>
	public virtual EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity) {
		EncounterEntityTags tags = EncounterEntityTags.None;
		if (referenceEntity != null) {
			if (referenceEntity.EncounterEntityGUID == this.EncounterEntityGUID) {
				tags |= EncounterEntityTags.Me;
			} else {
				tags |= EncounterEntityTags.Other;
			}

			if (referenceEntity is IEncounterEntityGroup) {
				IEncounterEntityGroup group = referenceEntity as IEncounterEntityGroup;
				if (group.GroupEncounterGUID == this.GroupEncounterGUID) {
					tags |= EncounterEntityTags.SameGroup;
				} else {
					tags |= EncounterEntityTags.OtherGroup;
				}
			}
		}

		return tags;
	}

	/// <summary>
	/// Walks up the ancestors and returns the nearest one that passes the filter. Tags are computed
	/// relative to referenceEntity, and it returns null once the root is passed without a match.
	/// </summary>
	public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity) {
		if (this.Parent != null) {
			EncounterEntityTags tags = EncounterEntity.GetEntityTags(this.Parent, referenceEntity);
			if (filterDefinition.IsEntityValid(this.Parent.Type, tags, Parent.PrerequisiteContext)) {
				return this.Parent;
			}

			return this.Parent.GetFilteredParent(filterDefinition, referenceEntity);
		}

		return null;
	}

	/// <summary>
	/// Same walk as GetFilteredSubEntities, but tags come from GetEntityTagsAtTime.
	/// </summary>
	public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity) {
		if (this.SubEntityType == EncounterEntityType.Undefined) {
			yield break;
		}

		// A null filter, or a filter aimed at this entity's direct child type, is handled one
		// level down.
		if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType) {
			foreach (IEncounterEntity entity in this.GetFilteredSubEntitiesInternalAtTime(time, subEntities, filterDefinition, referenceEntity)) {
				yield return entity;
			}
		} else if (filterDefinition.EntityType > this.SubEntityType) {
			foreach (IEncounterEntity entity in subEntities) {
				foreach (IEncounterEntity subEntity in entity.GetFilteredSubEntitiesAtTime(time, entity.SubEntities, filterDefinition, referenceEntity)) {
					yield return subEntity;
				}
			}
		}
	}

	/// <summary>
	/// Lazily yields the sub-entities that match, chosen by comparing the filter's EntityType with
	/// SubEntityType. It yields nothing when this entity declares no sub-entity type.
	/// </summary>
	public virtual IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity) {
		if (this.SubEntityType == EncounterEntityType.Undefined) {
			yield break;
		}

		if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType) {
			foreach (IEncounterEntity entity in this.GetFilteredSubEntitiesInternal(subEntities, filterDefinition, referenceEntity)) {
				yield return entity;
			}
		} else if (filterDefinition.EntityType > this.SubEntityType) {
			foreach (IEncounterEntity entity in subEntities) {
				foreach (IEncounterEntity subEntity in entity.GetFilteredSubEntities(entity.SubEntities, filterDefinition, referenceEntity)) {
					yield return subEntity;
				}
			}
		}
	}

	/// <summary>
	/// Allocation-free variant that appends matches to result and descends through SubEntitiesList
	/// rather than SubEntities.
	/// </summary>
	public virtual void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result) {
		if (this.SubEntityType == EncounterEntityType.Undefined) {
			return;
		}

		if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType) {
			this.GetFilteredSubEntitiesInternal(subEntities, filterDefinition, referenceEntity, ref result);
		} else if (filterDefinition.EntityType > this.SubEntityType) {
			for (int index = 0; index < subEntities.Count; index++) {
				IEncounterEntity entity = subEntities[index];
				entity.GetFilteredSubEntities(entity.SubEntitiesList, filterDefinition, referenceEntity, ref result);
			}
		}
	}

	/// <summary>
	/// Time-aware counterpart of GetFilteredSubEntitiesInternal, using GetEntityTagsAtTime for each
	/// candidate.
	/// </summary>
	protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternalAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity) {
		if (filterDefinition == null) {
			foreach (IEncounterEntity subEntity in subEntities) {
				yield return subEntity;
				foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntitiesAtTime(time, subEntity.SubEntities, filterDefinition, referenceEntity)) {
					yield return subSubEntity;
				}
			}
		} else {
			foreach (IEncounterEntity subEntity in subEntities) {
				EncounterEntityTags tags = subEntity.GetEntityTagsAtTime(time, referenceEntity);
				if (filterDefinition.IsEntityValid(subEntity.Type, tags, subEntity.PrerequisiteContext)) {
					yield return subEntity;
				}
			}
		}
	}

	/// <summary>
	/// With a null filter it yields every descendant in pre-order: each child comes just before its
	/// own subtree. With a filter it tests only the given level and does not recurse.
	/// </summary>
	protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternal(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity) {
		if (filterDefinition == null) {
			foreach (IEncounterEntity subEntity in subEntities) {
				yield return subEntity;
				foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntities(subEntity.SubEntities, filterDefinition, referenceEntity)) {
					yield return subSubEntity;
				}
			}
		} else {
			foreach (IEncounterEntity subEntity in subEntities) {
				EncounterEntityTags tags = EncounterEntity.GetEntityTags(subEntity, referenceEntity);
				if (filterDefinition.IsEntityValid(subEntity.Type, tags, subEntity.PrerequisiteContext)) {
					yield return subEntity;
				}
			}
		}
	}

	/// <summary>
	/// List form of the internal filter. A null filter appends the whole subtree in pre-order; a
	/// filter appends only matching direct entries.
	/// </summary>
	protected void GetFilteredSubEntitiesInternal(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result) {
		if (filterDefinition == null) {
			for (int index = 0; index < subEntities.Count; index++) {
				IEncounterEntity entity = subEntities[index];
				result.Add(entity);
				entity.GetFilteredSubEntities(entity.SubEntitiesList, filterDefinition, referenceEntity, ref result);
			}
		} else {
			for (int index = 0; index < subEntities.Count; index++) {
				IEncounterEntity entity = subEntities[index];
				EncounterEntityTags tags = EncounterEntity.GetEntityTags(entity, referenceEntity);
				if (filterDefinition.IsEntityValid(entity.Type, tags, entity.PrerequisiteContext)) {
					result.Add(entity);
				}
			}
		}
	}

	/// <summary>
	/// Derived constructors call this after setting any fields that AddDefaultDescriptor overrides
	/// read.
	/// </summary>
	protected virtual void BuildSimulationObject(Cyrotor.StaticString name) {
		SimulationObject simulationObjectToBuildUpon = this.GetSimulationObjectToBuildUpon();
		if (simulationObjectToBuildUpon != null) {
			base.SimulationObject = simulationObjectToBuildUpon.DuplicateFlat(name);
		} else {
			base.SimulationObject = new SimulationObject(name);
		}

		this.AddDefaultDescriptor(true);
		this.Refresh(false);
		// The backup is taken only once, after the default descriptor and refresh, and is named
		// after the object with a _Backup suffix. RestoreToInitialState depends on it.
		if (this.initialSimulationObject == null) {
			this.initialSimulationObject = base.SimulationObject.DuplicateFlat((string)name + "_Backup");
		}
	}

	/// <summary>
	/// Returning null makes BuildSimulationObject create a fresh simulation object; overrides can
	/// supply a template, which is copied flat.
	/// </summary>
	protected virtual SimulationObject GetSimulationObjectToBuildUpon() {
		return null;
	}

	/// <summary>
	/// Does nothing when there is no default descriptor name or the database has no entry for it.
	/// The flag chooses between adding and removing that descriptor.
	/// </summary>
	protected virtual void AddDefaultDescriptor(bool add = true) {
		if (this.SimulationObjectDefaultDescriptor == null) {
			return;
		}

		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Encounter.AssertNotNull(database);

		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(this.SimulationObjectDefaultDescriptor, out descriptor)) {
			if (add) {
				this.AddDescriptor(descriptor, false);
			} else {
				this.RemoveDescriptor(descriptor);
			}
		}
	}

	/// <summary>
	/// Runs the base disposal first, then releases the backup, the parent link and the prerequisite
	/// context's interpreter data. The disposed flag makes repeated calls return early.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (this.disposed) {
			return;
		}

		base.Dispose(disposing);
		if (disposing) {
			if (this.initialSimulationObject != null) {
				this.initialSimulationObject.Dispose();
			}

			this.Parent = null;

			if (this.prerequisiteContext != null) {
				this.prerequisiteContext.InterpreterContext.Clear();
				this.prerequisiteContext.SimulationObject = null;
				this.prerequisiteContext = null;
			}

			this.disposed = true;
		}
	}

	#region Fields

	protected PrerequisiteContext prerequisiteContext;

	/// <summary>
	/// Flat snapshot taken when the simulation object is first built; it is null before
	/// BuildSimulationObject.
	/// </summary>
	private SimulationObject initialSimulationObject;

	/// <summary>
	/// Set by the first assignment to Status and reapplied by RestoreToInitialState.
	/// </summary>
	private EncounterEntityStatus initialStatus = EncounterEntityStatus.Unset;

	private EncounterEntityStatus status = EncounterEntityStatus.Unset;

	#endregion
}
