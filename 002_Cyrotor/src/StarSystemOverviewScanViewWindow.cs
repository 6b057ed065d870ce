/*
 * Overview scan view that binds its info panel to a colonized star system drawn near the screen
 * center. SpecificUpdate marks the window dirty when the camera moves or the bound system is
 * collected. Refresh then drops a system that has left the focus radius, searches the repository
 * for a focused one, and refreshes the panel. The bound system, the camera service and the
 * repository are held by weak references, and each service is fetched again once its reference
 * dies. The panel is bound and unbound only through the ColonizedStarSystem property setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

public class StarSystemOverviewScanViewWindow : GuiLayeredScanViewWindow
{
	public ScanViewSystemOverviewInfoPanel InfoPanel;

	/// <summary>
	/// Radius in screen units, multiplied by the upscale factor when compared.
	/// </summary>
	public float MaxDistanceToScreenCenter = 350f;

	private Vector3 screenCenter = Vector3.zero;
	private Vector3 lastCameraPosition = Vector3.zero;
	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> starSystemRepository;
	private Cyrotor.WeakReference<ICameraService> cameraService;
	private Cyrotor.WeakReference<ColonizedStarSystem> lastBoundStarSystem;

	private StarSystemOverviewScanViewGuiElement systemOverviewGuiElement;

	/// <summary>
	/// Casts on first use; if the scan-view element is of another type, the cast gives null and is
	/// retried on each get.
	/// </summary>
	public StarSystemOverviewScanViewGuiElement SystemOverviewGuiElement
	{
		get
		{
			if (this.systemOverviewGuiElement == null)
			{
				this.systemOverviewGuiElement = (this.ScanViewGuiElement as StarSystemOverviewScanViewGuiElement);
			}
			return this.systemOverviewGuiElement;
		}
	}

	private Cyrotor.WeakReference<ColonizedStarSystem> ColonizedStarSystem
	{
		get
		{
			return this.lastBoundStarSystem;
		}
		set
		{
			// The old system is unbound only if it is still alive, and the new one is bound only
			// if alive, so a dead reference is stored without binding.
			if (this.lastBoundStarSystem != null && this.lastBoundStarSystem.IsAlive)
			{
				this.InfoPanel.Unbind();
			}

			this.lastBoundStarSystem = value;

			if (this.lastBoundStarSystem != null && this.lastBoundStarSystem.IsAlive)
			{
				this.InfoPanel.Bind(this.StarSystemRepository, this.lastBoundStarSystem.Target);
			}
		}
	}

	private ICameraService CameraService
	{
		get
		{
			// Fetched again when never fetched, collected, or pointing at nothing.
			if (this.cameraService == null || !this.cameraService.IsAlive || this.cameraService.Target == null)
			{
				this.cameraService = Services.GetServiceWeakRef<ICameraService>();
				Gui.AssertNotNull(this.cameraService);
				Gui.Assert(this.cameraService.IsAlive);
			}
			return this.cameraService.Target;
		}
	}

	private IColonizedStarSystemRepositoryService StarSystemRepository
	{
		get
		{
			if (this.starSystemRepository == null || !this.starSystemRepository.IsAlive || this.starSystemRepository.Target == null)
			{
				this.starSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
				Gui.AssertNotNull(this.starSystemRepository);
				Gui.Assert(this.starSystemRepository.IsAlive);
			}
			return this.starSystemRepository.Target;
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The center is computed once, here, in upscaled units, so IsFocusedByCamera compares
		// against the screen size at load time.
		this.screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
		this.screenCenter *= AgeUtils.CurrentUpscaleFactor();
		this.InfoPanel.Load(this.SystemOverviewGuiElement);
	}

	protected override void Unload()
	{
		base.Unload();
		this.InfoPanel.Unload();
		this.cameraService = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// A zero camera position makes the first update see a change and mark the window dirty;
		// the bound system is cleared directly, without unbinding the panel.
		this.lastCameraPosition = Vector3.zero;
		this.lastBoundStarSystem = null;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		// Goes through the setter so that the panel is unbound as the window hides.
		this.ColonizedStarSystem = null;
	}

	protected override void Refresh()
	{
		base.Refresh();

		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.IsAlive && this.ColonizedStarSystem.Target != null && !this.IsFocusedByCamera(this.ColonizedStarSystem.Target))
		{
			this.ColonizedStarSystem = null;
		}

		if (this.ColonizedStarSystem == null || !this.ColonizedStarSystem.IsAlive || this.ColonizedStarSystem.Target == null)
		{
			// Each focused system is assigned in turn, so the last one the repository yields stays
			// bound, and each earlier one is bound and then unbound.
			foreach (var colonizedStarSystem in this.StarSystemRepository.GetValues())
			{
				if (this.IsFocusedByCamera(colonizedStarSystem))
				{
					this.ColonizedStarSystem = colonizedStarSystem;
				}
			}
		}

		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.IsAlive && this.ColonizedStarSystem.Target != null)
		{
			this.InfoPanel.Refresh(this.ColonizedStarSystem.Target);
		}
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();

		if (this.Visible)
		{
			Vector3 position = this.CameraService.Camera.transform.position;
			if (this.lastCameraPosition != position)
			{
				this.lastCameraPosition = position;
				this.Dirty = true;
			}

			// A bound system that has been collected also forces a refresh, which then searches
			// for a new one.
			if (this.ColonizedStarSystem != null && !this.ColonizedStarSystem.IsAlive)
			{
				this.Dirty = true;
			}
		}
	}

	private bool IsFocusedByCamera(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null || colonizedStarSystem.Node == null || colonizedStarSystem.Node.Exploration == null)
		{
			return false;
		}

		// Systems the player has not explored are never picked.
		if (colonizedStarSystem.Node.Exploration.GetState(Gui.PlayerEmpire) == EntityExploration.State.Unexplored)
		{
			return false;
		}

		Vector3 screenPosition = this.CameraService.Camera.WorldToScreenPoint(colonizedStarSystem.GalaxyPosition);
		// Depth is zeroed so that only the on-screen distance counts; with an upscale factor of 1,
		// a system 300 units from the center is inside the default radius of 350.
		screenPosition.z = 0f;

		return Vector3.Distance(this.screenCenter, screenPosition) < this.MaxDistanceToScreenCenter * AgeUtils.CurrentUpscaleFactor();
	}
}
