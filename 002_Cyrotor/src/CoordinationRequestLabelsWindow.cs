/*
 * Keeps one on-screen label for each coordination request entity. Labels are created from the game
 * entity repository at game start and on its Add events, and directly by the request service for
 * requests owned by the player's empire; removal events from either source destroy them. Services
 * arrive asynchronously, the camera in Load and the rest in OnGameCreated, and the property
 * setters move event subscriptions from the old service to the new one. Each Refresh computes
 * culling first, then visibility and position from that culling, then content. Camera movement
 * while visible repeats the first two steps, and the request toggle, player change and layer state
 * decide whether culled-in labels may show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

public class CoordinationRequestLabelsWindow : GuiWindow
{
	/// <summary>
	/// InstantiateLabel creates every new label as a child of this container, cloned from
	/// RequestLabelPrefab.
	/// </summary>
	public AgeTransform RequestLabelsContainer;

	public UnityEngine.Transform RequestLabelPrefab;

	/// <summary>
	/// Assigned in Load and cleared in Unload; SpecificUpdate and
	/// RefreshLabelsVisibilityAndPosition read its Target, so they expect Load to have completed.
	/// </summary>
	private Cyrotor.WeakReference<ICameraService> cameraService;

	/// <summary>
	/// Assigned in OnGameCreated and cleared in OnGameReleasing; RefreshLabelsCulling queries it
	/// for the requests currently in view.
	/// </summary>
	private Cyrotor.WeakReference<IGalaxyEntityCullingService> galaxyEntityCullingService;

	/// <summary>
	/// Backing field; assign through GameEntityRepositoryService so the repository change handler
	/// follows the service.
	/// </summary>
	private Cyrotor.WeakReference<IGameEntityRepositoryService> privateGameEntityRepositoryService;

	/// <summary>
	/// Backing field; assign through LayerService so the layer change handler follows the service.
	/// </summary>
	private Cyrotor.WeakReference<ILayerService> privateLayerService;

	private ICoordinationRequestRepositoryService requestService;

	private IPlayerControllerRepositoryService playerService;

	/// <summary>
	/// Every label this window owns. CreateCoordinationRequestLabelIfNeeded reuses an entry whose
	/// CoordinationRequest is null before instantiating a new one.
	/// </summary>
	private List<CoordinationRequestLabel> coordinationRequestLabels = new List<CoordinationRequestLabel>();

	/// <summary>
	/// Last camera position seen by SpecificUpdate. It starts at zero, so the first visible update
	/// with the camera anywhere else triggers a culling and position pass.
	/// </summary>
	private Vector3 previousCameraPosition = Vector3.zero;

	/// <summary>
	/// Collected once in Awake; animated to the current layer at game creation and on every layer
	/// change.
	/// </summary>
	private LabelMetaModifier[] metaModifiers;

	/// <summary>
	/// Set by OnPlayerEmpireChanged and null when that empire is not a MajorEmpire; each label uses
	/// it to decide whether its request is visible.
	/// </summary>
	public MajorEmpire LookingEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// Read by RefreshLabelsVisibility through CanShowRequestsDependingOnLayer; updated at game
	/// creation and on each layer change.
	/// </summary>
	public StaticString CurrentLayerDescriptor
	{
		get;
		private set;
	}

	public ICoordinationRequestRepositoryService RequestService
	{
		get
		{
			return this.requestService;
		}
		private set
		{
			// Handlers leave the old service before the new one is stored, so assigning null, as
			// OnGameReleasing does, simply detaches them.
			if (this.requestService != null)
			{
				this.requestService.OnCoordinationRequestCollectionChange -= new CollectionChangeEventHandler(this.RequestService_OnCoordinationRequestChange);
				this.requestService.OnShowRequestToggleChange -= new EventHandler(this.RequestService_OnShowRequestToggleChange);
			}
			this.requestService = value;
			if (this.requestService != null)
			{
				this.requestService.OnCoordinationRequestCollectionChange += new CollectionChangeEventHandler(this.RequestService_OnCoordinationRequestChange);
				this.requestService.OnShowRequestToggleChange += new EventHandler(this.RequestService_OnShowRequestToggleChange);
			}
		}
	}

	public IPlayerControllerRepositoryService PlayerService
	{
		get
		{
			return this.playerService;
		}
		private set
		{
			if (this.playerService != null)
			{
				this.playerService.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerService_ActivePlayerControllerChange);
			}
			this.playerService = value;
			if (this.playerService != null)
			{
				this.playerService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerService_ActivePlayerControllerChange);
			}
		}
	}

	protected Cyrotor.WeakReference<ILayerService> LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		set
		{
			// With a weak reference, handlers are moved only while its Target is non-null.
			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged -= new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}
			this.privateLayerService = value;
			if (this.privateLayerService != null && this.privateLayerService.Target != null)
			{
				this.privateLayerService.Target.LayerDescriptorChanged += new EventHandler<LayerDescriptorChangedEventArgs>(this.LayerService_LayerDescriptorChanged);
			}
		}
	}

	private Cyrotor.WeakReference<IGameEntityRepositoryService> GameEntityRepositoryService
	{
		get
		{
			return this.privateGameEntityRepositoryService;
		}
		set
		{
			if (this.privateGameEntityRepositoryService != null && this.privateGameEntityRepositoryService.Target != null)
			{
				this.privateGameEntityRepositoryService.Target.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryChange);
			}
			this.privateGameEntityRepositoryService = value;
			if (this.privateGameEntityRepositoryService != null && this.privateGameEntityRepositoryService.Target != null)
			{
				this.privateGameEntityRepositoryService.Target.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryChange);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Only modifiers present under this window at Awake are collected; children added later
		// are not animated.
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
		{
			this.cameraService = serviceWeakRef;
		});
		yield break;
	}

	protected override void Unload()
	{
		this.cameraService = null;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// The services are awaited in sequence, so the label creation below runs only once all
		// five are assigned and the repository and layer targets can be read.
		yield return Gui.WaitForServiceThenAssignWeakRef<IGalaxyEntityCullingService>(delegate(Cyrotor.WeakReference<IGalaxyEntityCullingService> serviceWeakRef)
		{
			this.galaxyEntityCullingService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(delegate(Cyrotor.WeakReference<IGameEntityRepositoryService> serviceWeakRef)
		{
			this.GameEntityRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>(delegate(Cyrotor.WeakReference<ILayerService> serviceWeakRef)
		{
			this.LayerService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssign<ICoordinationRequestRepositoryService>(delegate(ICoordinationRequestRepositoryService service)
		{
			this.RequestService = service;
		});
		yield return Gui.WaitForServiceThenAssign<IPlayerControllerRepositoryService>(delegate(IPlayerControllerRepositoryService service)
		{
			this.PlayerService = service;
		});
		// The list is cleared, not destroyed: the previous game's label objects were destroyed in
		// OnGameReleasing. Entities that are not requests are skipped inside
		// CreateCoordinationRequestLabelIfNeeded.
		this.coordinationRequestLabels.Clear();
		foreach (IGameEntity entity in this.GameEntityRepositoryService.Target.GameEntities)
		{
			this.CreateCoordinationRequestLabelIfNeeded(entity);
		}
		// The window takes the current layer, which its labels' visibility reads, as its modifiers do.
		this.CurrentLayerDescriptor = this.LayerService.Target.LayerDescriptorCurrent;
		foreach (LabelMetaModifier metaModifier in this.metaModifiers)
		{
			metaModifier.AnimateToLayer(this.LayerService.Target.LayerDescriptorCurrent);
		}
		yield break;
	}

	protected override void OnGameReleasing()
	{
		// Each label is unbound and unloaded before its GameObject is destroyed; the list keeps
		// these entries until OnGameCreated clears it.
		for (int i = this.coordinationRequestLabels.Count - 1; i >= 0; i--)
		{
			this.coordinationRequestLabels[i].Unbind();
			this.coordinationRequestLabels[i].Unload();
			UnityEngine.Object.Destroy(this.coordinationRequestLabels[i].gameObject);
		}
		this.galaxyEntityCullingService = null;
		// Setting these properties to null runs their setters, which unsubscribe this window's
		// handlers.
		if (this.RequestService != null)
		{
			this.RequestService = null;
		}
		if (this.PlayerService != null)
		{
			this.PlayerService = null;
		}
		if (this.LayerService != null)
		{
			this.LayerService = null;
		}
		if (this.GameEntityRepositoryService != null)
		{
			this.GameEntityRepositoryService = null;
		}
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Marking dirty makes the next Refresh recompute culling, position and content for the
		// newly shown window.
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		// With every label culled out, the visibility pass hides all of them, whatever their
		// empire visibility.
		this.MarkLabelsCulledOut();
		this.RefreshLabelsVisibilityAndPosition();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Order matters: culling sets CulledIn, the visibility pass reads it, and the content pass
		// then marks dirty only the labels that ended up shown.
		this.RefreshLabelsCulling();
		this.RefreshLabelsVisibilityAndPosition();
		this.RefreshLabelsContent();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (!base.Visible || !Gui.IsInGame)
		{
			return;
		}
		Vector3 position = this.cameraService.Target.Camera.transform.position;
		// Refreshes only when the camera has moved since the last visible update, so a still
		// camera costs nothing per frame.
		if (this.previousCameraPosition == position)
		{
			return;
		}
		this.previousCameraPosition = position;
		this.RefreshLabelsCulling();
		this.RefreshLabelsVisibilityAndPosition();
	}

	public CoordinationRequestLabel GetCoordinationRequestLabel(GameEntityGUID guid)
	{
		// Linear scan returning the first label whose request has this GUID, or null when none
		// does.
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			if (this.coordinationRequestLabels[i].CoordinationRequest.GUID == guid)
			{
				return this.coordinationRequestLabels[i];
			}
		}
		return null;
	}

	private void RefreshLabelsVisibilityAndPosition()
	{
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			CoordinationRequestLabel coordinationRequestLabel = this.coordinationRequestLabels[i];
			// Culled-out labels are always hidden; culled-in ones show or hide by LookingEmpire
			// and are repositioned only while the window itself is shown.
			if (!coordinationRequestLabel.CulledIn)
			{
				coordinationRequestLabel.Hide();
			}
			else
			{
				coordinationRequestLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
				if (base.Shown)
				{
					coordinationRequestLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
				}
			}
		}
	}

	private void RefreshLabelsContent()
	{
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			// Hidden labels are left clean; they are marked dirty on a later pass once shown.
			if (this.coordinationRequestLabels[i].Shown)
			{
				this.coordinationRequestLabels[i].Dirty = true;
			}
		}
	}

	private void RefreshLabelsCulling()
	{
		List<IGalaxyEntityWithCulling> visibleEntities;
		// When the culling service has no list, an empty one is used, so every label ends up
		// culled out.
		if (!this.galaxyEntityCullingService.Target.TryGetVisibleEntities<GalaxyCoordinationRequest>(out visibleEntities))
		{
			visibleEntities = new List<IGalaxyEntityWithCulling>();
		}
		// Each label is reset to culled out and culled in again only if its request matches a
		// visible entity. Example: three labels, with visible entities for the requests of labels
		// 0 and 2, leaves label 1 with CulledIn false.
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			CoordinationRequestLabel coordinationRequestLabel = this.coordinationRequestLabels[i];
			coordinationRequestLabel.CulledIn = false;
			for (int j = 0; j < visibleEntities.Count; j++)
			{
				GalaxyCoordinationRequest galaxyCoordinationRequest = visibleEntities[j] as GalaxyCoordinationRequest;
				View.AssertNotNull(galaxyCoordinationRequest);
				if (coordinationRequestLabel.CoordinationRequest == galaxyCoordinationRequest.CoordinationRequest)
				{
					coordinationRequestLabel.CulledIn = true;
					break;
				}
			}
		}
	}

	private void MarkLabelsCulledOut()
	{
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			this.coordinationRequestLabels[i].CulledIn = false;
		}
	}

	private CoordinationRequestLabel InstantiateLabel(CoordinationRequest coordinationRequest)
	{
		// The returned label is already parented, bound and appended to coordinationRequestLabels.
		CoordinationRequestLabel label = this.RequestLabelsContainer.InstantiateChild<CoordinationRequestLabel>(this.RequestLabelPrefab, "Child");
		label.Parent = this;
		label.Bind(coordinationRequest);
		this.coordinationRequestLabels.Add(label);
		return label;
	}

	private void CreateCoordinationRequestLabelIfNeeded(IGameEntity gameEntity)
	{
		CoordinationRequest coordinationRequest = gameEntity as CoordinationRequest;
		// Returns early for entities that are not requests and for requests that already have a
		// label, so an entity reported twice gets a single label.
		if (coordinationRequest != null)
		{
			for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
			{
				if (this.coordinationRequestLabels[i].CoordinationRequest == coordinationRequest)
				{
					return;
				}
			}
			CoordinationRequestLabel coordinationRequestLabel = null;
			for (int j = 0; j < this.coordinationRequestLabels.Count; j++)
			{
				if (this.coordinationRequestLabels[j].CoordinationRequest == null)
				{
					coordinationRequestLabel = this.coordinationRequestLabels[j];
					break;
				}
			}
			if (coordinationRequestLabel == null)
			{
				coordinationRequestLabel = this.InstantiateLabel(coordinationRequest);
			}
			coordinationRequestLabel.Parent = this;
			coordinationRequestLabel.Bind(coordinationRequest);
			coordinationRequestLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
			// Position is computed only for a label that ended up visible, using the camera from
			// Gui.GetCamera.
			if (coordinationRequestLabel.Visible)
			{
				coordinationRequestLabel.RefreshPositionAndSize(Gui.GetCamera());
			}
		}
	}

	private void DestroyCoordinationRequestLabelIfNeeded(GameEntityGUID guid)
	{
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			CoordinationRequestLabel coordinationRequestLabel = this.coordinationRequestLabels[i];
			// Only the first label bound to this GUID is removed; labels with no request are
			// skipped.
			if (coordinationRequestLabel.CoordinationRequest != null && coordinationRequestLabel.CoordinationRequest.GUID == guid)
			{
				bool shown = coordinationRequestLabel.Shown;
				// A shown label is flagged DestroyOnEndHide and left to finish hiding; a label
				// that is not shown has its GameObject destroyed immediately. Either way it leaves
				// the list and is unbound and unloaded now.
				if (shown)
				{
					coordinationRequestLabel.DestroyOnEndHide = true;
					coordinationRequestLabel.Hide();
				}
				this.coordinationRequestLabels.Remove(coordinationRequestLabel);
				coordinationRequestLabel.Unbind();
				coordinationRequestLabel.Unload();
				if (!shown)
				{
					UnityEngine.Object.Destroy(coordinationRequestLabel.gameObject);
				}
				return;
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// A non-major empire sets LookingEmpire to null and does not mark the window dirty.
		this.LookingEmpire = (playerEmpire as MajorEmpire);
		if (this.LookingEmpire != null)
		{
			this.Dirty = true;
		}
	}

	private void GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		// An Add looks the entity up by GUID and creates a label only if it is a request; a Remove
		// destroys by GUID; other actions are ignored.
		if (e.Action == GameEntityRepositoryChangeAction.Add)
		{
			IGameEntity gameEntity = null;
			this.GameEntityRepositoryService.Target.TryGetValue(e.GameEntityGuid, out gameEntity);
			View.AssertNotNull(gameEntity);
			this.CreateCoordinationRequestLabelIfNeeded(gameEntity);
			return;
		}
		if (e.Action == GameEntityRepositoryChangeAction.Remove)
		{
			this.DestroyCoordinationRequestLabelIfNeeded(e.GameEntityGuid);
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Marking dirty makes the next Refresh recompute label positions and sizes under the new
		// scale.
		this.Dirty = true;
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		// Only the descriptor and modifiers change here; label visibility is not re-evaluated
		// until RefreshLabelsVisibility runs.
		this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].AnimateToLayer(this.CurrentLayerDescriptor);
		}
	}

	private void RequestService_OnCoordinationRequestChange(object sender, CollectionChangeEventArgs e)
	{
		if (e != null)
		{
			CoordinationRequest coordinationRequest = e.Element as CoordinationRequest;
			if (e.Action == CollectionChangeAction.Add)
			{
				// Only requests owned by the player's empire get a label here, and its text field
				// takes focus when the label allows it.
				if (coordinationRequest != null && coordinationRequest.OwnerEmpire == Gui.PlayerEmpire)
				{
					CoordinationRequestLabel coordinationRequestLabel = this.InstantiateLabel(coordinationRequest);
					if (coordinationRequestLabel.CanFocusTextField())
					{
						coordinationRequestLabel.SetFocus();
					}
				}
				return;
			}
			if (e.Action == CollectionChangeAction.Remove)
			{
				// The Remove branch reads the element's GUID, so it expects the removed element to
				// be a CoordinationRequest.
				this.DestroyCoordinationRequestLabelIfNeeded(coordinationRequest.GUID);
				return;
			}
			if (e.Action == CollectionChangeAction.Refresh)
			{
				for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
				{
					// Every label bound to the element refreshes immediately; if the element is
					// not a request, this matches labels whose request is null.
					if (this.coordinationRequestLabels[i].CoordinationRequest == coordinationRequest)
					{
						this.coordinationRequestLabels[i].RefreshNow();
					}
				}
			}
		}
	}

	private void RequestService_OnShowRequestToggleChange(object sender, EventArgs e)
	{
		this.RefreshLabelsVisibility();
	}

	private void PlayerService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.RefreshLabelsVisibility();
	}

	private void RefreshLabelsVisibility()
	{
		for (int i = 0; i < this.coordinationRequestLabels.Count; i++)
		{
			// Shown labels are hidden whenever CanShowRequestLabel is false. The toggle and the
			// layer are checked only before showing a hidden label, so turning the toggle off does
			// not hide anything here by itself.
			if (!this.coordinationRequestLabels[i].CanShowRequestLabel() && this.coordinationRequestLabels[i].Shown)
			{
				this.coordinationRequestLabels[i].Hide();
			}
			else if (this.RequestService.ShowRequestToggle && !this.coordinationRequestLabels[i].Shown && this.coordinationRequestLabels[i].CanShowRequestLabel() && this.CanShowRequestsDependingOnLayer(this.CurrentLayerDescriptor))
			{
				this.coordinationRequestLabels[i].Show();
			}
		}
	}

	public bool CanShowRequestsDependingOnLayer(StaticString layer)
	{
		// Requests may show only on these four named layers; any other descriptor returns false.
		return layer == (StaticString)"InformativeGalaxyLayer" || layer == (StaticString)"ConstellationLayer" || layer == (StaticString)"SystemsLayer" || layer == (StaticString)"SystemLayer";
	}

	public bool CanShowTextFieldDependingOnLayer(StaticString layer)
	{
		// Text fields are allowed on a narrower set than requests: only these two system layers.
		return layer == (StaticString)"SystemsLayer" || layer == (StaticString)"SystemLayer";
	}
}
