/*
 * Displays a Probe game entity in the galaxy view. Ignite binds the probe and places the transform
 * at its galaxy position. It tints any dashed mesh with the owning empire's color and subscribes
 * to the probe's visibility-layer changes and to active player controller changes; Release removes
 * those subscriptions and releases the vision disk. Unity's per-frame Update keeps the position in
 * sync, and its first run also sets the heading, the active state and the vision disk.
 * RefreshVisibility shows or hides the whole GameObject from the active empire's visibility layer,
 * while UpdateVisionRange draws the disk only for empires that share vision with the probe's
 * owner.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using UnityEngine;

public class GalaxyProbe : GalaxyEntity, IGalaxyEntityWithCulling, IComparable, IComparable<GalaxyProbe>
{
	private DiskRenderer diskRenderer;

	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

	/// <summary>
	/// Ignite sets this to false and Update sets it to true once heading, visibility and vision
	/// disk are applied, so that setup runs once per binding.
	/// </summary>
	private bool firstUpdateDone;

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
			return 0.1f;
		}
	}

	int IGalaxyEntityWithCulling.InternalIndex
	{
		get;
		set;
	}

	public bool Visible
	{
		get;
		set;
	}

	public Transform Transform
	{
		get;
		private set;
	}

	public Probe Probe
	{
		get;
		private set;
	}

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		// The cast is checked before anything is subscribed, so a non-Probe entity throws with no
		// event handlers registered yet.
		this.Probe = (gameEntity as Probe);
		if (this.Probe == null)
		{
			throw new NullReferenceException("The game entity is not a Probe.");
		}
		this.Transform = base.transform;
		this.Transform.position = this.Probe.GalaxyPosition;
		this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
		this.Probe.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
		this.playerControllerRepository.Target.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		this.diskRenderer = this.Transform.GetComponentInChildren<DiskRenderer>();
		this.firstUpdateDone = false;
		DashedMeshRenderer componentInChildren = this.Transform.GetComponentInChildren<DashedMeshRenderer>();
		if (componentInChildren != null)
		{
			componentInChildren.MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, this.Probe.Empire.Color);
		}
		// Unity does not call Update on an inactive GameObject, so the first update is forced
		// here; its RefreshVisibility may then activate the object.
		if (!this.gameObject.activeSelf)
		{
			this.Update();
		}
		yield break;
	}

	public override void Release(GalaxyEntity.UnbindType unbindType)
	{
		base.Release(unbindType);
		if (this.playerControllerRepository != null && this.playerControllerRepository.IsAlive)
		{
			this.playerControllerRepository.Target.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.IPlayerControllerRepositoryService_ActivePlayerControllerChange);
		}
		if (this.Probe != null)
		{
			this.Probe.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
			this.Probe = null;
		}
		if (this.diskRenderer != null)
		{
			this.diskRenderer.Release();
			this.diskRenderer = null;
		}
	}

	public int CompareTo(object obj)
	{
		return this.CompareTo((GalaxyProbe)obj);
	}

	/// <summary>
	/// Unbound views sort after bound ones, two unbound views compare equal, and otherwise the
	/// probe GUIDs decide the order.
	/// </summary>
	public int CompareTo(GalaxyProbe other)
	{
		if (this.Probe == null && other.Probe == null)
		{
			return 0;
		}
		if (this.Probe == null)
		{
			return 1;
		}
		if (other.Probe == null)
		{
			return -1;
		}
		return this.Probe.GUID.CompareTo(other.Probe.GUID);
	}

	private void Update()
	{
		this.UpdatePosition();
		if (!this.firstUpdateDone)
		{
			// Atan2 gives the angle from +x in degrees. Unity yaw is measured
			// from +z, hence 90 - angle. For example (0,0,1) gives 90 and yaw 0, and (1,0,0) gives
			// 0 and yaw 90.
			float directionAngle = Mathf.Atan2(this.Probe.Direction.z, this.Probe.Direction.x) * Mathf.Rad2Deg;
			this.Transform.eulerAngles = new Vector3(0f, 90f - directionAngle, 0f);
			this.RefreshVisibility();
			this.UpdateVisionRange();
			this.firstUpdateDone = true;
		}
	}

	private void UpdatePosition()
	{
		this.Transform.position = this.Probe.GalaxyPosition;
	}

	private void UpdateVisionRange()
	{
		if (this.diskRenderer != null)
		{
			// Hidden is set first so that every failed check below leaves the disk hidden.
			this.diskRenderer.Hidden = true;
			if (this.playerControllerRepository != null && this.playerControllerRepository.IsAlive && this.playerControllerRepository.Target.ActivePlayerController != null)
			{
				Empire empire = this.playerControllerRepository.Target.ActivePlayerController.Empire as Empire;
				View.AssertNotNull(empire);
				// The bit test passes when the active empire's sharing mask contains the probe
				// owner's bit; for example, sharing 0b0110 and owner bits 0b0100 give 0b0100, so
				// the disk is drawn at VisionRange.
				if (this.Probe != null && this.Probe.VisionActive && (empire.VisionSharingBits & this.Probe.Empire.Bits) != 0L)
				{
					this.diskRenderer.Radius = this.Probe.VisionRange;
					this.diskRenderer.Hidden = false;
					this.diskRenderer.Draw();
					if (!this.diskRenderer.enabled)
					{
						this.diskRenderer.enabled = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Both results depend on the active empire, so each switch of player controller recomputes
	/// them.
	/// </summary>
	private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.UpdateVisionRange();
		this.RefreshVisibility();
	}

	private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		this.RefreshVisibility();
	}

	private void RefreshVisibility()
	{
		// Unknown and Known deactivate the object, which also stops Unity calling Update. Visible
		// and Exposed activate it and snap it to the probe's position. Any other layer leaves the
		// state unchanged.
		EntityVisibility.Layer layer = this.Probe.Visibility[this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire];
		switch (layer)
		{
		case EntityVisibility.Layer.Unknown:
		case EntityVisibility.Layer.Known:
			this.Transform.gameObject.SetActive(false);
			break;
		case EntityVisibility.Layer.Visible:
		case EntityVisibility.Layer.Exposed:
			this.Transform.gameObject.SetActive(true);
			this.UpdatePosition();
			break;
		}
	}
}
