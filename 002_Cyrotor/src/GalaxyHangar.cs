using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

using UnityEngine;

/// <summary>
/// Model script used to control the look of the orbital structures
/// Its parameters can be altered in unity
/// @see GalaxyEntity
/// @see GalaxyDockableStructure
/// </summary>
public class GalaxyHangar : GalaxyGarrison
{
	static readonly float HangarAngleInDeg = 45f;

	/// <summary>
	/// Runs once, on first use of the type. The registry value replaces the initializer, and 120
	/// degrees is used when the key is absent.
	/// </summary>
	static GalaxyHangar()
	{
		Registry registry = Cyrotor.Unity.Runtime.Runtime.Registry;
		HangarAngleInDeg = registry.GetValue<float>("View/Galaxy/GalaxyHangar/HangarAngle", 120);
	}

	public Hangar Hangar { get; private set; }

	protected GameNode Node { get; private set; }

	#region Unity & Component API
	/// <summary>
	/// base.Ignite runs first, so Garrison, the cached transform and CursorTarget exist before
	/// placement.
	/// </summary>
	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);

		// Check and save the data.
		this.Hangar = gameEntity as Hangar;
		if (this.Hangar == null)
		{
			throw new InvalidOperationException("The game entity is not a Hangar.");
		}

		// Set the parent game object and relative position.
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		// The hangar is attached to the node of the entity that owns it.
		Node = positioningService.GetGameNode(this.Hangar.OwnerEntity.NodePosition);


		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		GameObject nodeObject = null;
		// If the node's view object is not registered yet, the hangar stays unparented and
		// unplaced.
		if (galaxyEntityFactoryService.TryGetValue(Node.GUID, out nodeObject))
		{
			Place(nodeObject, HangarAngleInDeg);
		}
		else
		{
			View.LogWarning("[Dock] GalaxyHangar #{0}'s GameNode has not been registered yet.", this.Hangar.GUID);
		}

		// Subscribe to the event chain that controls the garrison display.
		Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(playerControllerRepository != null && playerControllerRepository.IsAlive);
		playerControllerRepository.Target.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		this.Node.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
		this.Hangar.CompositionChanged += new EventHandler(Hangar_CompositionChanged);

		// Hide the hangar right away when it holds no ship.
		if (this.Hangar.Ships.Count == 0)
		{
			this.SetVisible(false);
		}

		// Set the empire color on the underlying mesh.
		this.RefreshEmpireColor();
		this.RefreshVisibility();
	}

	public override void Release(UnbindType unbindType)
	{
		if (this.Node != null)
		{
			// Removing a newly built delegate works because delegates compare by target and
			// method.
			this.Node.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
			this.Node = null;
		}

		if (this.Hangar != null)
		{
			this.Hangar.CompositionChanged -= new EventHandler(Hangar_CompositionChanged);
			this.Hangar = null;
		}

		Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		// The weak reference is checked because the repository may no longer be alive at this
		// point.
		if (playerControllerRepository != null && playerControllerRepository.IsAlive)
		{
			playerControllerRepository.Target.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		}

		base.Release(unbindType);
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Camera camera = Camera.current;
		if (camera.name == "Default Camera")
		{
			Gizmos.color = Color.Lerp(Gizmos.color, Color.white, 0.5f);
			Vector3 rayStartBase = this.Transform.position + Vector3.up * 2.2f;
			Vector3 cameraRightDown = camera.transform.right;
			// Rays are spread along the camera's right axis. With 4 ships, integer count / 2 = 2
			// gives offsets -0.5, -0.25, 0 and 0.25.
			for (int i = 0, count = this.Hangar.Ships.Count; i < count; i++)
			{
				Vector3 rayStert = cameraRightDown * ((i - count / 2) / (float)count);
				Gizmos.DrawRay(rayStartBase + rayStert, Vector3.down);
			}
		}
	}
	#endregion

	#region Messaging methods
	void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		View.AssertNotNull(this.Hangar);

		this.RefreshVisibility();
	}

	void Hangar_CompositionChanged(object sender, EventArgs e)
	{
		View.AssertNotNull(this.Hangar);
		this.RefreshVisibility();
	}

	void RefreshEmpireColor()
	{
		Empire empire = this.Hangar != null ? this.Hangar.Empire : null;
		if (empire != null)
		{
			// Passing true includes inactive children, so hidden renderers already carry the
			// colour when they are shown.
			DashedMeshRenderer[] meshRenderers = base.gameObject.GetComponentsInChildren<DashedMeshRenderer>(true);
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				meshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empire.Color);
			}
		}
	}

	void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		View.AssertNotNull(this.Hangar);
		View.AssertNotNull(this.Hangar.Empire);

		this.RefreshEmpireColor();
		// On a player change, visibility comes from ShouldBeShown alone; the docked-fleet test in
		// RefreshVisibility is not run here.
		this.SetVisible(this.ShouldBeShown());
	}
	#endregion

	#region Protected and private methods
	/// <summary>
	/// Parenting comes first so that localPosition is relative to the node. The offset along
	/// forward is -5.5 + 0.5 * scale.x; scale 1 gives -5 and scale 2 gives -4.5.
	/// </summary>
	public void Place(GameObject nodeObject, float angle)
	{
		this.Transform.parent = nodeObject.transform;
		this.Transform.eulerAngles = new Vector3(0, angle, 0);
		this.Transform.localPosition = this.Transform.forward * (-5.5f + 0.5f * (this.Transform.localScale.x));
	}

	/// <summary>
	/// The service is called only when activeSelf actually changes, so repeated calls do nothing
	/// and Register and Unregister stay paired.
	/// </summary>
	public void SetVisible(bool visible)
	{
		IVisibleGalaxyHangarRepositoryService visibleGarrisonService = Services.GetService<IVisibleGalaxyHangarRepositoryService>();
		Gui.AssertNotNull(visibleGarrisonService);
		if (visible && !this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
			visibleGarrisonService.Register(this);
		}
		else if (!visible && this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(false);
			visibleGarrisonService.Unregister(this);
		}
	}

	/// <summary>
	/// Hidden when there are no ships, or when a non-automated fleet of the same empire is docked
	/// here. The mothership fleet of the exploited system at this node is ignored.
	/// </summary>
	public void RefreshVisibility()
	{
		if (this.Hangar.Ships == null || this.Hangar.Ships.Count == 0)
		{
			this.SetVisible(false);
			return;
		}

		Empire empire = this.Hangar.Empire;
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();

		// Try to get the origin Fleet if it exists.
		Fleet originFleet = null;
		// Without the interior agency no origin fleet is found, and every docked fleet is tested.
		if (departmentOfTheInterior != null)
		{
			ExploitedStarSystem exploitedStarSystem = departmentOfTheInterior.GetStarSystem(this.Node.NodePosition, false) as ExploitedStarSystem;
			if (exploitedStarSystem != null)
			{
				Game.AssertNotNull(exploitedStarSystem.Mothership);
				originFleet = exploitedStarSystem.Mothership.Garrison as Fleet;
			}
		}

		// Test if there are garrisons in the node.
		for (int i = 0; i < this.Node.DockedEntities.Count; i++)
		{
			Fleet dockedFleet = this.Node.DockedEntities[i];
			if (dockedFleet == originFleet)
			{
				// The origin fleet does not hide the hangar.
				continue;
			}
			if (dockedFleet.IsAutomated)
			{
				// We don't want to unlock the view for automated fleet (they cannot move).
				continue;
			}
			if (dockedFleet.Empire != empire)
			{
				continue;
			}

			// Hang on - We don't want to display the fleet since it can bear the weight of all this beauty.
			this.SetVisible(false);
			return;
		}

		this.SetVisible(this.ShouldBeShown());
	}

	/// <summary>
	/// Shown only for the local player's own hangar, when it has ships and the player's visibility
	/// of the node is at least Visible.
	/// </summary>
	bool ShouldBeShown()
	{
		// Plain logic here.
		bool explored = this.Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible;
		bool ourHangar = this.Hangar != null && this.Hangar.Empire == Gui.PlayerEmpire;
		bool thereAreShips = this.Hangar != null && this.Hangar.ShipsCount > 0;

		return explored && ourHangar && thereAreShips;
	}
	#endregion
}
