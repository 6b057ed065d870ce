/*
 * Binds a galaxy-map node view to its GameNode and keeps the view in step with that node's
 * visibility, exploration, guard state, past encounters and wrecked motherships as seen by the
 * active player. Ignite subscribes to node and player-controller events, reserves GPU color slots
 * and builds the first visuals. Release removes those subscriptions and frees the slots, so the
 * two calls must be paired. Rings are drawn with colors that encode slot indices, and the real
 * colors are changed inside those slots through the color evolution service. Guard feedback is
 * refreshed through a camera pre-render hook that is registered again each time it is needed, not
 * every frame.
 */
#region

using System;
using System.ComponentModel;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;

#endregion

/// <summary>
///   Base class for node in the galaxy
/// </summary>
public class GalaxyNode : GalaxyEntity, IGalaxyEntityWithCulling ,IGalaxyEntityWithFocus
{
	/// <summary>
	/// Layer in which CanBeZoomedOn limits zooming on discovered nodes to those where the player
	/// holds a colony that is not Lost.
	/// </summary>
	private static readonly StaticString NoZoomLayerDescriptorName = (StaticString)"SystemOverviewLayer";

	protected Transform myTransform;
	protected IGPUColorEvolutionService colorEvolutionService;
	protected IPlayerControllerRepositoryService playerControllerRepository;
	protected IInfluenceService influenceService;
	[SerializeField]
	private UnityEngine.Object dockingOrbitPrefab;
	private GameObject dockingOrbit;
	private bool selected;
	private bool highlighted;
	private CameraPreRenderHookHandler cameraPreRenderHookHandler;
	private bool registeredInCameraPreRenderHookHandlerAutoClear;
	/// <summary>
	/// Slot indices in the GPU color evolution service; -1 means no slot is held, and Ignite
	/// asserts this before it assigns them.
	/// </summary>
	private int dockingColorIndex = -1;
	private int statusColorIndex = -1;
	/// <summary>
	/// Starts true, so a first culling pass that reports the node visible raises no change.
	/// </summary>
	private bool cullingVisible = true;

	public GalaxyNode()
	{
	}

	public GameNode Node { get; private set; }

	public WreckedMothershipCursorTarget WreckedMothershipCursorTarget { get; private set; }
	
	public FleetDockingController FleetDockingController { get; private set; }
	#region Culling
	
	/// <summary>
	/// Culling treats nodes as static and uses a fixed bounding sphere of radius 2 for them.
	/// </summary>
	bool IGalaxyEntityWithCulling.Static
	{
		get
		{
			return true;
		}
	}
	
	float IGalaxyEntityWithCulling.BoundingSphereRadius
	{
		get
		{
			return 2.0f;
		}
	}
	
	int IGalaxyEntityWithCulling.InternalIndex
	{
		get;
		set;
	}
	
	bool IGalaxyEntityWithCulling.Visible
	{
		get
		{
			return cullingVisible;
		}
		set
		{
			// Only a real change reaches OnCullingVisibilityChange, so assigning the same value
			// again does nothing.
			if (cullingVisible == value)
				return;
			cullingVisible = value;
			this.OnCullingVisibilityChange(value);
		}
	}

	#endregion
	Transform IGalaxyEntityWithCulling.Transform
	{
		get
		{
			return this.myTransform;
		}
	}
	#region Focus
	
	public Vector3 Position
	{
		get
		{
			return this.myTransform.position;
		}
	}
	public bool IsFocused { get; protected set; }
	#endregion

	#region Status
	public int StatusColorIndex
	{
		get
		{
			return this.statusColorIndex;
		}
	}
	public int DockingColorIndex
	{
		get
		{
			return this.dockingColorIndex;
		}
	}
	#endregion
	#region GuardFeedback
	/// <summary>
	/// Delay in seconds passed to Destroy when the guard feedback is removed, leaving time for a
	/// fade-off animation.
	/// </summary>
	protected static readonly float DefaultWaitingTimeForFadeOffAnimation = 1f;
	private static readonly Color DefaultGuardFeedbackColor = new Color(1f, 1f, 1f, 1f);
	public GameObject GuardFeedbackPrefab;
	public float GuardAnimationSpeed = 0.2f;
	private GameObject guardFeedback;
	/// <summary>
	/// Slot holding the guarding empire's color; it is registered on first need, reused afterwards
	/// and freed in ReleaseFeedbacks.
	/// </summary>
	private int guardFeedbackFirstSlotIndex = -1;
	#endregion

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		// The base binding runs first; Node is then taken from the entity, and the node's events
		// are hooked before any visual is built.
		yield return base.Ignite(gameEntity);

		this.Node = gameEntity as GameNode;

		this.Node.Visibility.OnLayerChanged += EntityVisibility_OnLayerchanged;
		this.Node.GuardingEmpireChanged += new EventHandler(Node_GuardingEmpireChanged);
		this.Node.Exploration.OnStateChanged += EntityExploration_OnStateChanged;
		this.Node.OnPastEncounterAdded += Node_OnPastEncounterAdded;
		this.Node.WreckedMothershipsCollectionChanged += Node_WreckedMothershipsCollectionChanged;
		
		if (this.Node != null)
		{
			this.FleetDockingController = this.gameObject.AddComponent<FleetDockingController_DiplomaticState>();
			yield return this.FleetDockingController.Ignite(this.Node);
		}
		
		// Replays markers for encounters that happened before this view existed, in one call: two
		// past encounters with counts 3 and 2 give a single call that adds 5 markers.
		int pastEncounterCount = this.Node.PastEncounters != null ? this.Node.PastEncounters.Count : 0;
		
		if (pastEncounterCount > 0)
		{
			int encountersCount = 0;
			
			for (int i = 0; i < pastEncounterCount; i++)
			{
				encountersCount += this.Node.PastEncounters[i].EncountersCount;
			}
			
			this.Node_OnPastEncounterAdded(this, encountersCount);
		}

		this.myTransform = this.transform;
		this.myTransform.position = this.Node.GalaxyPosition;
		
		// The services are looked up before the color slots, the feedbacks and the hook
		// registration below, because all of those use them.
		this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);

		this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(this.playerControllerRepository);
		this.playerControllerRepository.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;

		this.influenceService = Cyrotor.Unity.Framework.Services.GetService<IInfluenceService>();
		View.AssertNotNull(this.influenceService);

		colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
		View.Assert(colorEvolutionService != null && colorEvolutionService.Loaded);

		View.Assert(dockingColorIndex == -1);
		// The docking ring uses a shared predefined slot, while the status slot is registered for
		// this node and starts white with zero alpha; Release frees both.
		dockingColorIndex = colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);

		View.Assert(statusColorIndex == -1);
		statusColorIndex = colorEvolutionService.RegisterColorSlot(new Color32(255, 255, 255, 0));

		this.IgniteFeedbacks();

		// Queues a first guard feedback update for the next camera pre-render.
		this.RegisterInCameraPreRenderHookHandlerAutoClearIFN();
		
		// Reads the active player through playerControllerRepository, so it must come after that
		// lookup.
		this.UpdateWreckedMothershipVisual();
	}

	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		base.Release(unbindType);

		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
			this.playerControllerRepository = null;
		}

		this.influenceService = null;

		CursorTarget cursorTarget = base.GetComponent<CursorTarget>();
		if (cursorTarget != null)
		{
			cursorTarget.Release();
		}

		// Feedbacks are released while colorEvolutionService is still set, because
		// ReleaseFeedbacks frees the guard slot through it.
		this.ReleaseFeedbacks();
		
		if (this.FleetDockingController != null)
		{
			this.FleetDockingController.Release();
			this.FleetDockingController = null;
		}

		if (this.Node != null)
		{
			this.Node.OnPastEncounterAdded -= this.Node_OnPastEncounterAdded;
			this.Node.WreckedMothershipsCollectionChanged -= Node_WreckedMothershipsCollectionChanged;
			this.Node.GuardingEmpireChanged -= new EventHandler(Node_GuardingEmpireChanged);
			if (this.Node.Exploration != null)
			{
				this.Node.Exploration.OnStateChanged -= EntityExploration_OnStateChanged;
			}
			if (this.Node.Visibility != null)
			{
				this.Node.Visibility.OnLayerChanged -= EntityVisibility_OnLayerchanged;
			}
		}
		this.Node = null;

		// Both slots are freed and reset to -1, so a later Ignite passes its assertions.
		if (colorEvolutionService != null)
		{
			colorEvolutionService.FreeColorSlot(dockingColorIndex);
			dockingColorIndex = -1;
			colorEvolutionService.FreeColorSlot(statusColorIndex);
			statusColorIndex = -1;
			colorEvolutionService = null;
		}

		if (this.WreckedMothershipCursorTarget != null)
		{
			this.WreckedMothershipCursorTarget.Release();
			this.WreckedMothershipCursorTarget = null;
		}

		// Clears the registration flag and drops the pre-render subscription if the handler is
		// still loaded.
		this.UnregisterInCameraPreRenderHookHandlerAutoClearIFN();
		this.cameraPreRenderHookHandler = null;
		this.myTransform = null;
	}
	public virtual void OnFocusStart()
	{
		this.IsFocused = true;
	}
	public virtual void OnFocusEnd()
	{
		this.IsFocused = false;
	}
	public virtual bool CanBeFocused(Empire empire)
	{
		// Focus needs at least Revealed exploration for the given empire.
		return this.Node.Exploration[empire] >= EntityExploration.State.Revealed;
	}
	/// <summary>
	/// Zooming is refused in one case only: the player's empire has discovered the node, the
	/// current layer is the system overview layer named above, and the player has no colonized star
	/// system here other than a Lost one. Every other path returns true, including undiscovered
	/// nodes.
	/// </summary>
	public bool CanBeZoomedOn()
	{
		Empire playerEmpire = Gui.PlayerEmpire;
		bool isDiscovered = this.Node.DiscoveryStatuses[playerEmpire.Index];
		if (!isDiscovered)
		{
			return true;
		}
		ILayerService layerService = Cyrotor.Unity.Framework.Services.GetService<ILayerService>();
		View.AssertNotNull(layerService);
		if (layerService.LayerDescriptorCurrent != NoZoomLayerDescriptorName)
		{
			return true;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		View.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.Node.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State != StarSystemState.Lost)
		{
			return true;
		}
		return false;
	}
	#region Selection/Hilight
	/// <summary>
	/// Selection and highlight both feed GetStatusColor and the value passed in UpdateStatusColor,
	/// so the status slot is refreshed on each change.
	/// </summary>
	public void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		this.selected = selected;
		this.UpdateStatusColor();
	}
	public void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		this.highlighted = highlighted;
		this.UpdateStatusColor();
	}
	#endregion
	#region Methods
	/// <summary>
	/// Hooks for derived classes; the base versions react to nothing except the guard feedback in
	/// UpdateFeedbacks.
	/// </summary>
	protected virtual void OnCullingVisibilityChange(bool visibilityNow)
	{
	}
	#region Feedback Methods
	protected virtual void IgniteFeedbacks()
	{
	}
	protected virtual void UpdateFeedbacks()
	{
		this.UpdateGuardFeedback();
	}
	protected virtual void ReleaseFeedbacks()
	{
		if (guardFeedbackFirstSlotIndex != -1)
		{
			colorEvolutionService.FreeColorSlot(guardFeedbackFirstSlotIndex);
			guardFeedbackFirstSlotIndex = -1;
		}
	}
	/// <summary>
	/// Instantiates the prefab under this node only when no object exists yet and a prefab is
	/// given; each CircleRenderer in it gets the encoded color, is drawn at the local origin and is
	/// unhidden.
	/// </summary>
	protected void CreateFeedbackObjectIFN(GameObject feedbackPrefab, Color32 circleEncodedColor, ref GameObject feedbackObject)
	{
		if (feedbackObject == null && feedbackPrefab != null)
		{
			feedbackObject = UnityEngine.Object.Instantiate(feedbackPrefab);
			feedbackObject.transform.parent = this.transform;
			feedbackObject.transform.localPosition = Vector3.zero;
			CircleRenderer[] circleRendererArray = feedbackObject.GetComponentsInChildren<CircleRenderer>();
			int circleRendererArray_length = circleRendererArray != null ? circleRendererArray.Length : 0;
			for (int circleRendererArray_i = 0; circleRendererArray_i < circleRendererArray_length; circleRendererArray_i++)
			{
				CircleRenderer circleRenderer = circleRendererArray[circleRendererArray_i];
				circleRenderer.Color = circleEncodedColor;
				circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
				circleRenderer.Hidden = false;
			}
		}
	}
	private void UpdateGuardFeedbackColor()
	{
		// Writes into the guard slot the color of the empire at GuardingEmpireIndex in the current
		// game's empire list.
		int empireIndex = Node.GuardingEmpireIndex;
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		var game = gameService.Game as Game;
		Empire empire = game.Empires[empireIndex];
		Vector4 guardEmpireColor = empire.Color;
		colorEvolutionService.ChangeColorSlot(guardFeedbackFirstSlotIndex, guardEmpireColor, 1f);
	}
	private void UpdateGuardFeedback()
	{
		// Nothing can be judged before a player empire exists.
		if (Gui.PlayerEmpire == null)
		{
			return;
		}
		Color32 circleEncodedColor = Color.white;
		bool isVisibilityForPlayerEmpireEnough = this.Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible;
		// Guard rings are shown only when the player sees the node at Visible or above and the
		// node is guarded.
		if (isVisibilityForPlayerEmpireEnough && Node.IsGuarded)
		{
			if (guardFeedbackFirstSlotIndex == -1)
			{
				guardFeedbackFirstSlotIndex = colorEvolutionService.RegisterColorSlot(DefaultGuardFeedbackColor);
			}
			// Packs two 16-bit slot indices into one Color32: red and green carry the low and high
			// bytes of the guard slot, blue and alpha those of the status slot. For a guard slot
			// of 300, red is 300 & 255 = 44 and green is (300 & 65280) >> 8 = 1.
			const int BlueMask = 255;
			const int GreenMask = BlueMask << 8;
			circleEncodedColor = new Color32(
				(byte)(guardFeedbackFirstSlotIndex & BlueMask),
				(byte)((guardFeedbackFirstSlotIndex & GreenMask) >> 8),
				(byte)(this.StatusColorIndex & BlueMask),
				(byte)((this.StatusColorIndex & GreenMask) >> 8));
		}
	
		if (isVisibilityForPlayerEmpireEnough && Node.IsGuarded)
		{
			if (guardFeedback == null)
			{
				// Creating the ring flips the guard flag that GetStatusColor reads from
				// guardFeedback, so the status slot is refreshed right after it.
				this.CreateFeedbackObjectIFN(this.GuardFeedbackPrefab, circleEncodedColor, ref this.guardFeedback);
				//Due to a slight disjunction in declaration order the status color is not correctly set at the beginning of the game
				UpdateStatusColor();
			}
			UpdateGuardFeedbackColor();
		}
		else if (this.guardFeedback != null)
		{
			// The reference is cleared at once, so GetStatusColor reports the node as unguarded
			// while the old object is still fading, and the status color is refreshed to match.
			UnityEngine.Object.Destroy(this.guardFeedback, DefaultWaitingTimeForFadeOffAnimation);
			this.guardFeedback = null;
			UpdateStatusColor();
		}
	}
	#endregion
	protected virtual void UpdateVisualAccordingToExploration()
	{
		var state = Node.Exploration.GetState(playerControllerRepository.ActivePlayerController.Empire as MajorEmpire);

		var collider = GetComponent<Collider>();
		// The collider is enabled only from Localized exploration upward, or in god mode, so
		// less-explored nodes cannot be picked.
		if (collider != null)
			collider.enabled = state >= EntityExploration.State.Localized || GodGalaxyCursor.IsGuiInGodMode();

		if (this.dockingOrbitPrefab != null && playerControllerRepository != null)
		{
			// The docking orbit is instantiated once, named after this node and parented to it;
			// later calls reuse it.
			if (this.dockingOrbit == null)
			{
				this.dockingOrbit = UnityEngine.Object.Instantiate(this.dockingOrbitPrefab) as GameObject;
				this.dockingOrbit.name = this.myTransform.name + "_DockingOrbit";
				this.dockingOrbit.transform.parent = this.myTransform;
			}
			CircleRenderer foregroundCircleRenderer = dockingOrbit.GetComponentInChildren<CircleRenderer>();
			if (foregroundCircleRenderer != null)
			{
				foregroundCircleRenderer.Draw(this.myTransform.position, 1f);

				const int BlueMask = 255;
				const int GreenMask = BlueMask << 8;

				// Same packing as the guard ring: the docking slot index goes in red and green,
				// the status slot index in blue and alpha.
				foregroundCircleRenderer.Color = new Color32(
					(byte)(dockingColorIndex & BlueMask),
					(byte)((dockingColorIndex & GreenMask) >> 8),
					(byte)(statusColorIndex & BlueMask),
					(byte)((statusColorIndex & GreenMask) >> 8));
			
				UpdateStatusColor();
			}
		}

		// Puts the node back on GalaxyPosition after the orbit has been attached.
		this.myTransform.position = Node.GalaxyPosition;
	}
	
	private void UpdateWreckedMothershipVisual()
	{
		// The wreck marker needs exploration above Identified and at least one wrecked mothership;
		// otherwise it is hidden if it is shown. On first need it is created through the mapping
		// service, placed at this node, loaded with this node and shown; later calls only show it
		// again.
		EntityExploration.State playerEmpireExplorationLevel = this.Node.Exploration.GetState(playerControllerRepository.ActivePlayerController.Empire as Empire);
		if (playerEmpireExplorationLevel <= EntityExploration.State.Identified)
		{
			if (this.WreckedMothershipCursorTarget != null && this.WreckedMothershipCursorTarget.Visible)
			{
				this.WreckedMothershipCursorTarget.Hide();
			}
			return;
		}

		if (!this.Node.HasWreckedMotherships)
		{
			if (this.WreckedMothershipCursorTarget != null && this.WreckedMothershipCursorTarget.Visible)
			{
				this.WreckedMothershipCursorTarget.Hide();
			}
			return;
		}

		if (this.WreckedMothershipCursorTarget == null)
		{
			IGalaxyEntityMappingService galaxyEntityMappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
			Game.AssertNotNull(galaxyEntityMappingService);

			GameObject go = galaxyEntityMappingService.Instantiate("ClassWreckedMothership", null, null);
			go.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
			Transform goTransform = go.transform;
			goTransform.parent = this.transform;
			goTransform.localPosition = Vector3.zero;
			goTransform.rotation = Quaternion.identity;
			this.WreckedMothershipCursorTarget = go.GetComponentInChildren<WreckedMothershipCursorTarget>();
			View.AssertNotNull(this.WreckedMothershipCursorTarget);
			this.WreckedMothershipCursorTarget.Load(this);
			this.WreckedMothershipCursorTarget.Show();
		}
		else if (!this.WreckedMothershipCursorTarget.Visible)
		{
			this.WreckedMothershipCursorTarget.Show();
		}
	}

	protected void UpdateStatusColor()
	{
		// Skips the update when no slot is held or the service is not loaded. Selected or
		// highlighted nodes pass 0.2 as the third argument instead of 0.1.
		if (statusColorIndex > 0 && colorEvolutionService.Loaded)
		{
			Color32 statusColor = this.GetStatusColor();
			colorEvolutionService.ChangeColorSlot(statusColorIndex, statusColor, (this.selected || this.highlighted) ? 0.2f : 0.1f);
		}
	}
	/// <summary>
	/// Each channel is a flag of 0 or 255. A visible, unselected, unguarded, explored node gives
	/// (255, 0, 255, 255); guarding with a ring present turns blue to 0.
	/// </summary>
	protected virtual Color32 GetStatusColor()
	{
		MajorEmpire player = playerControllerRepository.ActivePlayerController.Empire as MajorEmpire;
		EntityExploration.State entityExplorationState = Node.Exploration.GetState(player);
		EntityVisibility.Layer entityVisibilityLayer = Node.Visibility.GetLayer(player);
		bool isExploredDiscovered = entityExplorationState == EntityExploration.State.Identified || entityExplorationState == EntityExploration.State.Localized || entityExplorationState == EntityExploration.State.Revealed || entityExplorationState == EntityExploration.State.Owned;
		bool isVisible = entityVisibilityLayer == EntityVisibility.Layer.Visible || entityVisibilityLayer == EntityVisibility.Layer.Exposed;
		byte R =           (byte)(isVisible                                  ? 255 : 0); // Is star visible
		byte G =           (byte)((this.selected)                            ? 255 : 0); // Is star selected
		byte B =           (byte)((this.guardFeedback != null)               ? 0 : 255); // Is star Massively Guarded
		byte A =           (byte)((isExploredDiscovered)                     ? 255 : 0); // Is explored/Discovered
		Color32 statusColor = new Color32(R, G, B, A);
		return statusColor;
	}

	/// <summary>
	/// The flag is cleared here so that the next RegisterInCameraPreRenderHookHandlerAutoClearIFN
	/// call subscribes again; each registration is treated as lasting for one pre-render.
	/// </summary>
	protected virtual void OnPreRenderHook(Camera camera)
	{
		this.registeredInCameraPreRenderHookHandlerAutoClear = false;
		this.UpdateFeedbacks();
	}
	protected void RegisterInCameraPreRenderHookHandlerAutoClearIFN()
	{
		// The flag keeps the hook from being subscribed twice before it fires.
		if (!this.registeredInCameraPreRenderHookHandlerAutoClear)
		{
			this.registeredInCameraPreRenderHookHandlerAutoClear = true;
			this.cameraPreRenderHookHandler.OnPreRenderHookAutoClear += this.OnPreRenderHook;
		}
	}
	protected void Node_OnPastEncounterAdded(object sender, int count)
	{
		IPastEncounterRendererService pastEncounterRenderService = Services.GetService<IPastEncounterRendererService>();

		// Without the renderer service, no markers are added for these encounters.
		if (pastEncounterRenderService != null)
		{
			for (int i = 0; i < count; i++)
			{
				pastEncounterRenderService.AddPastEncounter(this.Node.GalaxyPosition);
			}
		}
	}

	private void UnregisterInCameraPreRenderHookHandlerAutoClearIFN()
	{
		if (this.registeredInCameraPreRenderHookHandlerAutoClear)
		{
			this.registeredInCameraPreRenderHookHandlerAutoClear = false;
			// The subscription is dropped only if the handler still exists and is loaded; the flag
			// is cleared either way.
			if (this.cameraPreRenderHookHandler != null && this.cameraPreRenderHookHandler.Loaded)
			{
				this.cameraPreRenderHookHandler.OnPreRenderHookAutoClear -= this.OnPreRenderHook;
			}
		}
	}
	#region Event handlers
	private void EntityVisibility_OnLayerchanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		// Reads the layer for the active player rather than from the event args, so a change for
		// any empire refreshes the view for that player. Layers outside the four listed leave the
		// docking controller as it was.
		EntityVisibility.Layer visibilityLayer = Node.Visibility[playerControllerRepository.ActivePlayerController.Empire as MajorEmpire];
		UpdateStatusColor();
		switch (visibilityLayer)
		{
			case EntityVisibility.Layer.Unknown:
			case EntityVisibility.Layer.Known:
				this.FleetDockingController.SetVisible(false);
				break;
			case EntityVisibility.Layer.Visible:
			case EntityVisibility.Layer.Exposed:
				this.FleetDockingController.SetVisible(true);
				break;
		}
		this.UpdateFeedbacks();
	}

	private void Node_GuardingEmpireChanged(object sender, EventArgs e)
	{
		// A guard change only schedules a feedback update for the next pre-render.
		this.RegisterInCameraPreRenderHookHandlerAutoClearIFN();
	}

	private void Node_WreckedMothershipsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		UpdateWreckedMothershipVisual();
	}

	private void EntityExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		MajorEmpire empire = playerControllerRepository.ActivePlayerController.Empire as MajorEmpire;
		// Exploration changes for any empire other than the active player's are ignored.
		if (e.Empire == empire)
		{
			this.UpdateVisualAccordingToExploration();
			this.UpdateWreckedMothershipVisual();
		}
	}

	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		// Switching the active player changes whose exploration drives the collider, the docking
		// orbit and the wreck marker, so both are rebuilt.
		this.UpdateVisualAccordingToExploration();
		this.UpdateWreckedMothershipVisual();
	}
	#endregion
	#endregion
}
