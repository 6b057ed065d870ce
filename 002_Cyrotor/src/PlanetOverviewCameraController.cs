/*
 * Camera controller for the single-planet view level, which it leaves by asking the current
 * GalaxyView for a level change. Binding a camera fetches the colonized star system repository and
 * subscribes to its collection changes, and unbinding unsubscribes and drops the reference, so the
 * two calls are paired. Removing a colonized system that holds the bound planet sends the view to
 * the galaxy overview. Right click, exit, zoom out or a downward wheel step return to system
 * management.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using UnityEngine;

public class PlanetOverviewCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IInputHandler
{
	private IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService;

	public Camera Camera
	{
		get;
		set;
	}

	public float FarClipPlane
	{
		get;
		set;
	}

	public float FieldOfView
	{
		get;
		set;
	}

	public float NearClipPlane
	{
		get;
		set;
	}

	public AbstractGalaxyPlanet Planet
	{
		get;
		private set;
	}

	public void BindPlanet(AbstractGalaxyPlanet planet)
	{
		this.Planet = planet;
	}

	public void OnAspectRatioChange(float aspectRatio)
	{
	}

	public void OnBindCamera(Camera camera)
	{
		this.Camera = camera;
		// Subscribes only while no service is held, so a second bind without an unbind does not
		// add a second handler.
		if (this.colonizedStarSystemRepositoryService == null)
		{
			this.colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
			View.AssertNotNull(this.colonizedStarSystemRepositoryService);
			this.colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged += this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
		}
	}

	public void OnUnbindCamera()
	{
		this.Camera = null;
		if (this.colonizedStarSystemRepositoryService != null)
		{
			this.colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged -= this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
			// Cleared so that the next bind fetches the service again and subscribes again.
			this.colonizedStarSystemRepositoryService = null;
		}
	}

	public void OnUpdateCamera()
	{
	}

	public bool CanHandleInput()
	{
		// Input is refused until both a camera and a planet are bound, and while AgeManager
		// reports the mouse as covered.
		return this.Camera != null && this.Planet && !AgeManager.IsMouseCovered;
	}

	public bool HandleInput(StaticString inputAction)
	{
		if (this.Camera == null || this.Planet == null || AgeManager.IsMouseCovered)
		{
			return false;
		}
		// Each of these actions is reported as consumed.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit || inputAction == InputAction.ZoomOut)
		{
			this.MoveToSystemManagementViewLevel();
			return true;
		}
		return false;
	}

	private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
		{
			for (int i = 0; i < colonizedStarSystem.Node.Planets.Count; i++)
			{
				// The comparison is by GUID against the planet bound through BindPlanet.
				if (colonizedStarSystem.Node.Planets[i].GUID == this.Planet.Planet.GUID)
				{
					this.MoveToGalaxyOverviewViewLevel(colonizedStarSystem, true);
				}
			}
		}
	}

	private void Update()
	{
		if (this.Camera == null || this.Planet == null || AgeManager.IsMouseCovered)
		{
			return;
		}
		// Skipped while AgeManager reports the wheel as grabbed.
		if (!AgeManager.IsWheelGrabbed)
		{
			float axis = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
			// Only downward scrolling leaves the level: an axis of -0.1 passes both tests, while
			// +0.1 or anything within Mathf.Epsilon of zero does nothing.
			if (Mathf.Abs(axis) > Mathf.Epsilon && axis < 0f)
			{
				this.MoveToSystemManagementViewLevel();
			}
		}
	}

	private void MoveToGalaxyOverviewViewLevel(ColonizedStarSystem starSystem, bool returnToLastPosition)
	{
		IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				// The arguments go in this order: first the return-to-last-position flag, then the
				// removed system.
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
				{
					returnToLastPosition,
					starSystem
				});
			}
		}
	}

	private void MoveToSystemManagementViewLevel()
	{
		IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), new object[]
				{
					this.Planet.GalaxyStarSystem
				});
			}
		}
	}
}
