/*
 * Mirrors registered galaxy entities into a Unity CullingGroup and keeps per-entity visibility
 * flags and lists of the visible ones. Register reserves a slot from an index allocator and writes
 * the entity's bounding sphere and a registration record at that index in two parallel arrays.
 * Unregister turns that slot back into a placeholder and releases it. The CullingGroup callback
 * only records new visibility; LateUpdate later applies it to the entities, moves non-static
 * spheres and rebuilds the visible lists before raising GalaxyEntityCullingUpdate. Nothing works
 * until LoadNow has obtained a camera, and Load, BindServices and Register each try it lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using static Cyrotor.Unity.Graphics.RendererContext;
using UnityEngine;

public class GalaxyEntityCulling : GalaxyViewTechniqueAncillary, IGalaxyEntityCullingService
{
	// Nested Types
	private struct GalaxyEntityCullingRegistration
	{
		// Fields
		public IGalaxyEntityWithCulling GalaxyEntity;

		/// <summary>
		/// Static entities keep the sphere written at registration, while non-static ones have
		/// theirs moved to the current transform position in LateUpdate.
		/// </summary>
		public bool IsStatic;

		/// <summary>
		/// PreviousVisibility is the value last pushed to the entity and NextVisibility is the
		/// latest CullingGroup result, and LateUpdate pushes only when they differ.
		/// </summary>
		public bool PreviousVisibility;

		public bool NextVisibility;

		// Constructors
		public GalaxyEntityCullingRegistration(IGalaxyEntityWithCulling galaxyEntity, bool isStatic)
			{
				bool nextVisibility;
				this.GalaxyEntity = galaxyEntity;
				this.IsStatic = isStatic;
				// Both start from the entity's own Visible flag, so nothing is pushed until the
				// CullingGroup reports otherwise; an empty slot starts invisible.
				nextVisibility = (galaxyEntity == null ? false : galaxyEntity.Visible);
				this.PreviousVisibility = nextVisibility;
				this.NextVisibility = nextVisibility;
				return;
			}
	}

	// Fields
	[SerializeField]
	private int baseBoundingSphereCount;

	/// <summary>
	/// Selects the renderer context whose CameraPreRenderHookHandler supplies the world camera in
	/// LoadNow.
	/// </summary>
	[SerializeField]
	[RendererContext]
	private int rendererContextIndex;

	private CullingGroup cullingGroup;

	/// <summary>
	/// Parallel to registeredGalaxyEncounterEntities: index i in both arrays belongs to the same
	/// entity, and that index is also stored in the entity's InternalIndex.
	/// </summary>
	private BoundingSphere[] cullingBoundingSphere;

	private GalaxyEntityCulling.GalaxyEntityCullingRegistration[] registeredGalaxyEncounterEntities;

	private AgeDynamicIndexAllocator cullingIndexAllocator;

	/// <summary>
	/// Keyed by exact runtime type; the same list objects are also held in
	/// perTypeVisibleEntitiesLists so they can be cleared without walking the dictionary.
	/// </summary>
	private Dictionary<Type, List<IGalaxyEntityWithCulling>> perTypeVisibleEntities;

	private List<List<IGalaxyEntityWithCulling>> perTypeVisibleEntitiesLists;

	private List<IGalaxyEntityWithCulling> visibleEntities;

	private bool loaded;

	private bool somethingHasChanged;

	/// <summary>
	/// Highest index Register has handed out; it never decreases, so LateUpdate also scans released
	/// slots, which hold placeholders.
	/// </summary>
	private int maxAllocatedIndex;

	private readonly GalaxyEntityCullingUpdateEventArgs defaultGalaxyEntityCullingUpdateEventArgs;

	// Constructors
	public GalaxyEntityCulling()
		{
			// Default of 512 slots, which the serialized value can override.
			this.baseBoundingSphereCount = 512;
			this.perTypeVisibleEntities = new Dictionary<Type, List<IGalaxyEntityWithCulling>>();
			this.perTypeVisibleEntitiesLists = new List<List<IGalaxyEntityWithCulling>>();
			this.visibleEntities = new List<IGalaxyEntityWithCulling>();
			this.defaultGalaxyEntityCullingUpdateEventArgs = new GalaxyEntityCullingUpdateEventArgs();
			return;
		}

	// Events
	public event EventHandler<GalaxyEntityCullingUpdateEventArgs> GalaxyEntityCullingUpdate;

	// Methods
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
		{
			yield return base.BindServices(serviceContainer);
			if (!this.loaded)
			{
				this.LoadNow();
			}
			serviceContainer.AddService<IGalaxyEntityCullingService>(this);
		}

	private void CleanUpUnityObject()
		{
			if (this.cullingGroup != null)
			{
				this.cullingGroup.enabled = false;
				this.cullingGroup.Dispose();
				this.cullingGroup = null;
				// Dropped with the group because GrowRegisteredEntities takes the old size from
				// this array's length.
				this.cullingBoundingSphere = null;
			}
			return;
		}

	private void CullingGroupOnStateChanged(CullingGroupEvent sphere)
		{
			int index;
			// sphere.index is the slot in cullingBoundingSphere and therefore also in the
			// registration array.
			index = sphere.index;
			// Placeholder slots are ignored so they never cause a rebuild, and entities are only
			// updated later in LateUpdate.
			if (this.registeredGalaxyEncounterEntities[index].GalaxyEntity != null)
			{
				this.registeredGalaxyEncounterEntities[index].NextVisibility = sphere.isVisible;
				this.somethingHasChanged = true;
			}
			return;
		}

	private void GrowRegisteredEntities(int newSize)
		{
			GalaxyEntityCulling.GalaxyEntityCullingRegistration[] galaxyEntityCullingRegistrations;
			BoundingSphere[] boundingSphereArray;
			int oldSize;
			int i;
			galaxyEntityCullingRegistrations = new GalaxyEntityCulling.GalaxyEntityCullingRegistration[newSize];
			boundingSphereArray = new BoundingSphere[newSize];
			oldSize = (this.cullingBoundingSphere == null ? 0 : this.cullingBoundingSphere.Length);
			i = 0;
			while (i < oldSize)
			{
				galaxyEntityCullingRegistrations[i] = this.registeredGalaxyEncounterEntities[i];
				boundingSphereArray[i] = this.cullingBoundingSphere[i];
				i = i + 1;
			}
			i = oldSize;
			// From the old size up to baseBoundingSphereCount, each slot gets a zero-radius
			// placeholder sphere centred at (0, 1000, 0) and an empty static registration; for
			// example, an old size of 0 with a base of 512 fills slots 0 to 511.
			while (i < this.baseBoundingSphereCount)
			{
				boundingSphereArray[i] = new BoundingSphere(new Vector4(0f, 1000f, 0f, 0f));
				galaxyEntityCullingRegistrations[i] = new GalaxyEntityCulling.GalaxyEntityCullingRegistration(null, true);
				i = i + 1;
			}
			this.cullingBoundingSphere = boundingSphereArray;
			this.registeredGalaxyEncounterEntities = galaxyEntityCullingRegistrations;
			// The CullingGroup references the array instead of copying it, so the new array must
			// be handed over again; later writes to cullingBoundingSphere reach the group
			// directly.
			this.cullingGroup.SetBoundingSpheres(this.cullingBoundingSphere);
			this.cullingGroup.SetBoundingSphereCount(this.cullingIndexAllocator.Count);
			return;
		}

	private void LateUpdate()
		{
			int listCount;
			if (!this.loaded)
			{
				return;
			}
			if (this.somethingHasChanged)
			{
				int listIndex;
				listCount = this.perTypeVisibleEntitiesLists.Count;
				listIndex = 0;
				while (listIndex < listCount)
				{
					// The lists are emptied, not replaced, so lists already returned by
					// TryGetVisibleEntities stay valid and see the new contents.
					this.perTypeVisibleEntitiesLists[listIndex].Clear();
					listIndex = listIndex + 1;
				}
				this.visibleEntities.Clear();
				List<IGalaxyEntityWithCulling> galaxyEntityWithCullings = null;
				Type type = null;
				for (int i = 0; i <= this.maxAllocatedIndex; i++)
				{
					// item is a copy of the struct, so anything that must persist is written
					// through the array index, as PreviousVisibility is below.
					GalaxyEntityCulling.GalaxyEntityCullingRegistration item = this.registeredGalaxyEncounterEntities[i];
					if (!item.IsStatic)
					{
						IGalaxyEntityWithCulling galaxyEntity = item.GalaxyEntity;
						// Writing into the array the group references moves the sphere for the
						// next culling pass.
						this.cullingBoundingSphere[i] = new BoundingSphere(galaxyEntity.Transform.position, galaxyEntity.BoundingSphereRadius);
					}
					if (item.NextVisibility != item.PreviousVisibility)
					{
						this.registeredGalaxyEncounterEntities[i].PreviousVisibility = item.NextVisibility;
						item.GalaxyEntity.Visible = item.NextVisibility;
					}
					if (item.GalaxyEntity != null && item.NextVisibility)
					{
						IGalaxyEntityWithCulling galaxyEntityWithCulling = item.GalaxyEntity;
						Type entityType = galaxyEntityWithCulling.GetType();
						// Caches the last type's list: entities of types A, A, B in a row cost two
						// dictionary lookups, not three.
						if (entityType != type)
						{
							if (!this.perTypeVisibleEntities.TryGetValue(entityType, out galaxyEntityWithCullings))
							{
								galaxyEntityWithCullings = new List<IGalaxyEntityWithCulling>();
								this.perTypeVisibleEntitiesLists.Add(galaxyEntityWithCullings);
								this.perTypeVisibleEntities.Add(entityType, galaxyEntityWithCullings);
							}
							type = entityType;
						}
						galaxyEntityWithCullings.Add(galaxyEntityWithCulling);
						this.visibleEntities.Add(galaxyEntityWithCulling);
					}
				}
			}
			// Raised on every LateUpdate while loaded, whether or not anything was rebuilt.
			if (this.GalaxyEntityCullingUpdate != null)
			{
				this.GalaxyEntityCullingUpdate(this, this.defaultGalaxyEntityCullingUpdateEventArgs);
			}
			return;
		}

	private bool LoadNow()
		{
			CameraPreRenderHookHandler cameraPreRenderHookHandler;
			// Without this handler there is no camera, so loading is abandoned with loaded still
			// false and is retried by the next Load, BindServices or Register.
			cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
			if (cameraPreRenderHookHandler == null)
			{
				return false;
			}
			this.cullingGroup = new CullingGroup();
			this.cullingIndexAllocator = new AgeDynamicIndexAllocator(this.baseBoundingSphereCount);
			// The arrays are sized to the allocator's capacity before any index is used.
			this.GrowRegisteredEntities(this.cullingIndexAllocator.Capacity);
			// This reserved index is not assigned to any entity.
			int reservedIndex = this.cullingIndexAllocator.ReserveIndex();
			this.cullingGroup.targetCamera = cameraPreRenderHookHandler.WorldCamera;
			this.cullingGroup.SetBoundingSpheres(this.cullingBoundingSphere);
			this.cullingGroup.SetBoundingSphereCount(this.cullingIndexAllocator.Count);
			this.cullingGroup.onStateChanged += this.CullingGroupOnStateChanged;
			this.cullingGroup.enabled = true;
			this.loaded = true;
			return true;
		}

	protected override void OnDestroy()
		{
			this.CleanUpUnityObject();
			base.OnDestroy();
			return;
		}

	void IGalaxyEntityCullingService.Register(IGalaxyEntityWithCulling galaxyEntity)
		{
			if (!this.loaded)
			{
				this.LoadNow();
			}
			if (galaxyEntity == null)
			{
				throw new NullReferenceException("galaxyEntity");
			}
			// An InternalIndex above zero marks an entity as already registered, so duplicate
			// registration is ignored.
			if (galaxyEntity.InternalIndex > 0)
			{
				return;
			}
			int reservedIndex = this.cullingIndexAllocator.ReserveIndex();
			// When the allocator's capacity reaches the array length, the arrays are rebuilt at
			// that capacity so reservedIndex stays in range.
			if (this.cullingIndexAllocator.Capacity >= this.cullingBoundingSphere.Length)
			{
				this.GrowRegisteredEntities(this.cullingIndexAllocator.Capacity);
			}
			this.maxAllocatedIndex = (reservedIndex > this.maxAllocatedIndex ? reservedIndex : this.maxAllocatedIndex);
			this.cullingBoundingSphere[reservedIndex] = new BoundingSphere(galaxyEntity.Transform.position, galaxyEntity.BoundingSphereRadius);
			this.registeredGalaxyEncounterEntities[reservedIndex] = new GalaxyEntityCulling.GalaxyEntityCullingRegistration(galaxyEntity, galaxyEntity.Static);
			galaxyEntity.InternalIndex = reservedIndex;
			// The group's sphere count follows the allocator's Count after every reservation or
			// release.
			this.cullingGroup.SetBoundingSphereCount(this.cullingIndexAllocator.Count);
			return;
		}

	bool IGalaxyEntityCullingService.TryGetVisibleEntities<T>(out List<IGalaxyEntityWithCulling> collection)
		{
			// The key is the exact runtime type recorded in LateUpdate, so T must be the concrete
			// class; this succeeds only once an entity of that type has been visible, and it
			// returns the live list.
			return this.perTypeVisibleEntities.TryGetValue(typeof(T), out collection);
		}

	void IGalaxyEntityCullingService.Unregister(IGalaxyEntityWithCulling galaxyEntity)
		{
			if (!this.loaded)
			{
				// Before loading, or after Unload, nothing is registered, so this does nothing.
				return;
			}
			if (galaxyEntity == null)
			{
				throw new NullReferenceException("galaxyEntity");
			}
			if (galaxyEntity.InternalIndex <= 0)
			{
				return;
			}
			int internalIndex = galaxyEntity.InternalIndex;
			// Zeroing InternalIndex lets the entity be registered again later.
			galaxyEntity.InternalIndex = 0;
			// The slot gets the same placeholder as unused slots, so LateUpdate and the culling
			// callback skip it.
			this.cullingBoundingSphere[internalIndex] = new BoundingSphere(new Vector4(0f, 1000f, 0f, 0f));
			this.registeredGalaxyEncounterEntities[internalIndex] = new GalaxyEntityCulling.GalaxyEntityCullingRegistration(null, true);
			this.cullingIndexAllocator.ReleaseIndex(internalIndex);
			this.cullingGroup.SetBoundingSphereCount(this.cullingIndexAllocator.Count);
			return;
		}

	IEnumerable<IGalaxyEntityWithCulling> IGalaxyEntityCullingService.EnumerateVisibleEntitiesNotOptimized(Predicate<IGalaxyEntityWithCulling> match)
		{
			int i = 0;
			// Lazily scans the flat visible list from the last rebuild, re-reading Count at each
			// step.
			while (i < this.visibleEntities.Count)
			{
				if (match(this.visibleEntities[i]))
				{
					yield return this.visibleEntities[i];
				}
				i++;
			}
		}

	public override IEnumerator Load()
		{
			yield return base.Load();
			if (!this.loaded)
			{
				this.LoadNow();
			}
		}

	public override void Unload()
		{
			int listCount;
			// Cleared first so LateUpdate stops before the arrays are released.
			this.loaded = false;
			listCount = this.perTypeVisibleEntitiesLists.Count;
			for (int i = 0; i < listCount; i++)
			{
				this.perTypeVisibleEntitiesLists[i].Clear();
			}
			this.perTypeVisibleEntitiesLists.Clear();
			this.perTypeVisibleEntities.Clear();
			this.registeredGalaxyEncounterEntities = null;
			this.visibleEntities.Clear();
			this.cullingIndexAllocator.Clear();
			this.CleanUpUnityObject();
			base.Unload();
			return;
		}

	public override void UnbindServices(IServiceContainer serviceContainer)
		{
			base.UnbindServices(serviceContainer);
			serviceContainer.RemoveService<IGalaxyEntityCullingService>();
			return;
		}
}
