/*
 * Shows a quest marker in the galaxy view and tints it through a GPU-side color slot. Ignite binds
 * the QuestMarker and waits frame by frame until the color evolution service exists. It then
 * registers a slot and writes the slot index into the color of every child circle renderer. Each
 * Update animates the slot color to show whether the marker's quest is pinned for the active
 * empire, and moves the marker onto the target fleet, a docking slot or the marker's own galaxy
 * position. Visibility follows the active player controller, and Release frees the slot and the
 * subscription.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using UnityEngine;

public class GalaxyQuestMarker : GalaxyEntity, IGalaxyEntityWithCulling
{
	[SerializeField]
	private float animationSpeed = 0.2f;

	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

	private IGPUColorEvolutionService colorEvolutionService;

	/// <summary>
	/// -1 means no slot is held; Release frees a slot only when the index is non-negative.
	/// </summary>
	private int colorSlotIndex = -1;

	/// <summary>
	/// Frames left before the first pinned-state color is pushed; Ignite sets it to 2.
	/// </summary>
	private int frameCountBeforeFadeIn;

	/// <summary>
	/// Last pinned state sent to the color slot, compared each frame to detect changes.
	/// </summary>
	private bool pinnedStatus;

	bool IGalaxyEntityWithCulling.Static
	{
		get
		{
			return false;
		}
	}

	float IGalaxyEntityWithCulling.BoundingSphereRadius
	{
		get
		{
			return 1f;
		}
	}

	int IGalaxyEntityWithCulling.InternalIndex
	{
		get;
		set;
	}

	public new Transform Transform
	{
		get
		{
			return base.transform;
		}
	}

	public bool Visible
	{
		get;
		set;
	}

	public QuestMarker Marker
	{
		get;
		private set;
	}

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		QuestMarker marker = gameEntity as QuestMarker;
		View.AssertNotNull(marker);
		this.Marker = marker;
		base.transform.position = this.Marker.GalaxyPosition;
		this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
		this.playerControllerRepository.Target.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		this.colorEvolutionService = null;
		// The service can be unavailable at first, so the coroutine yields one frame per failed
		// lookup instead of failing.
		while (this.colorEvolutionService == null)
		{
			this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
			if (this.colorEvolutionService == null)
			{
				yield return null;
			}
		}
		this.colorSlotIndex = this.colorEvolutionService.RegisterColorSlot(Color.black);
		this.frameCountBeforeFadeIn = 2;
		int lowByteMask = 255;
		int highByteMask = lowByteMask << 8;
		// The low byte of the slot index goes in red and the next byte in green, with blue and
		// alpha at 255; slot 300 gives red 44 and green 1. Bits above the second byte are dropped.
		Color32 slotColor = new Color32((byte)(this.colorSlotIndex & lowByteMask), (byte)((this.colorSlotIndex & highByteMask) >> 8), 255, 255);
		CircleRenderer[] circleRenderers = base.transform.GetComponentsInChildren<CircleRenderer>(true);
		int circleRendererCount = (circleRenderers != null) ? circleRenderers.Length : 0;
		for (int index = 0; index < circleRendererCount; index++)
		{
			circleRenderers[index].Color = slotColor;
		}
		this.UpdateVisibility();
		yield break;
	}

	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		if (this.playerControllerRepository != null && this.playerControllerRepository.Target != null)
		{
			this.playerControllerRepository.Target.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		}
		this.Marker = null;
		if (this.colorEvolutionService != null && this.colorSlotIndex >= 0)
		{
			this.colorEvolutionService.FreeColorSlot(this.colorSlotIndex);
			this.colorSlotIndex = -1;
		}
		base.Release(unbindType);
	}

	public bool IsMarkerOfPinnedQuest()
	{
		if (this.playerControllerRepository.IsAlive && this.playerControllerRepository.Target.ActivePlayerController != null)
		{
			Empire empire = this.playerControllerRepository.Target.ActivePlayerController.Empire as Empire;
			return this.Marker.IsMarkerOfPinnedQuestForEmpire(empire);
		}
		return false;
	}

	private void Update()
	{
		bool isPinned = this.IsMarkerOfPinnedQuest();
		bool pushPinState = false;
		// While the countdown runs, a color is pushed only when it reaches zero, so the slot is
		// first recolored after two frames; after that, a color is pushed only when the pinned
		// state flips.
		if (this.frameCountBeforeFadeIn > 0 && this.colorSlotIndex > 0)
		{
			this.frameCountBeforeFadeIn--;
			if (this.frameCountBeforeFadeIn == 0)
			{
				pushPinState = true;
			}
		}
		else if (this.pinnedStatus != isPinned)
		{
			pushPinState = true;
		}
		if (pushPinState)
		{
			this.pinnedStatus = isPinned;
			Color color = default(Color);
			// Pinned gives white and unpinned gives cyan (red 0, green and blue 1), faded at
			// animationSpeed.
			color.r = (!this.pinnedStatus) ? 0 : 1;
			color.g = 1f;
			color.b = 1f;
			color.a = 1f;
			this.colorEvolutionService.ChangeColorSlot(this.colorSlotIndex, color, this.animationSpeed);
		}
		if (this.Marker == null)
		{
			return;
		}
		// When the target has a galaxy fleet, the marker follows the fleet's position while its
		// label is visible, and otherwise a docking slot on the fleet's node; each missing link
		// falls back to the marker's own galaxy position.
		GalaxyFleet galaxyFleet = GalaxyEntity.GetGalaxyEntity(this.Marker.Target) as GalaxyFleet;
		if (galaxyFleet == null)
		{
			base.transform.position = this.Marker.GalaxyPosition;
			return;
		}
		if (galaxyFleet.IsLabelVisible)
		{
			base.transform.position = galaxyFleet.transform.position;
			return;
		}
		GameNode gameNode = galaxyFleet.Fleet.GetGameNode();
		if (gameNode == null)
		{
			base.transform.position = this.Marker.GalaxyPosition;
			return;
		}
		GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(gameNode) as GalaxyNode;
		if (galaxyNode == null)
		{
			base.transform.position = this.Marker.GalaxyPosition;
			return;
		}
		// A fleet with an attached Mothership uses the node's mothership docking slot; otherwise
		// the fleet's own docking slot is requested.
		for (int i = 0; i < galaxyFleet.Fleet.Ships.Count; i++)
		{
			Mothership mothership = galaxyFleet.Fleet.Ships[i] as Mothership;
			if (mothership != null && mothership.IsAttached)
			{
				DockingSlotCursorTarget mothershipDockingSlot = galaxyNode.FleetDockingController.GetMothershipDockingSlot();
				View.AssertNotNull(mothershipDockingSlot);
				base.transform.position = mothershipDockingSlot.QuestMarkerAnchor.position;
				return;
			}
		}
		DockingSlotCursorTarget dockingSlotForFleet = galaxyNode.FleetDockingController.GetDockingSlotForFleet(galaxyFleet.Fleet, true);
		View.AssertNotNull(dockingSlotForFleet);
		base.transform.position = dockingSlotForFleet.QuestMarkerAnchor.position;
	}

	private void UpdateVisibility()
	{
		bool isVisible = false;
		if (this.playerControllerRepository.IsAlive && this.playerControllerRepository.Target.ActivePlayerController != null)
		{
			// The marker is active only when the active empire is one of Marker.Empires; with no
			// active controller it is hidden.
			isVisible = Array.Exists<Empire>(this.Marker.Empires, (Empire empire) => empire == this.playerControllerRepository.Target.ActivePlayerController.Empire);
		}
		base.gameObject.SetActive(isVisible);
	}

	private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.UpdateVisibility();
	}
}
