/*
 * Turns zoom input into view-level changes while one star system is shown. Zooming out, through
 * the ZoomOut action or a negative scroll, clears selections and asks the current GalaxyView for
 * the galaxy overview. Zooming in asks for the planet overview of the highlighted planet, if there
 * is one. BindStarSystem also watches colonization changes, and losing this system's colony sends
 * the view back to the galaxy overview. All input paths do nothing without a bound camera and
 * system, or while the mouse is covered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class SystemManagementCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IInputHandler
{
	public Camera Camera { get; set; }

	public float FarClipPlane { get; set; }

	public float FieldOfView { get; set; }

	public float NearClipPlane { get; set; }

	public GalaxyStarSystem StarSystem { get; private set; }

	/// <summary>
	/// A non-null system subscribes and null unsubscribes. Each non-null bind adds another
	/// subscription, so rebinding without first passing null attaches the handler more than once.
	/// </summary>
	public void BindStarSystem(GalaxyStarSystem starSystem)
	{
		this.StarSystem = starSystem;
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		if (colonizedStarSystemRepositoryService != null)
		{
			if (this.StarSystem != null)
			{
				colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged += this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
			}
			else
			{
				colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged -= this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
			}
		}
	}

	public void OnAspectRatioChange(float aspectRatio)
	{
	}

	public void OnBindCamera(Camera camera)
	{
		this.Camera = camera;
	}

	public void OnUnbindCamera()
	{
		this.Camera = null;
	}

	public void OnUpdateCamera()
	{
	}

	public bool CanHandleInput()
	{
		return this.Camera != null && this.StarSystem && !AgeManager.IsMouseCovered;
	}

	public bool HandleInput(StaticString inputAction)
	{
		if (this.Camera == null || this.StarSystem == null || AgeManager.IsMouseCovered)
		{
			return false;
		}
		// Both checks run independently, and the method returns false on every path, even after
		// acting.
		if (inputAction == InputAction.ZoomOut)
		{
			this.MoveToGalaxyOverviewViewLevel(false);
		}
		if (inputAction == InputAction.ZoomIn)
		{
			this.MoveToPlanetOverviewViewLevel();
		}
		return false;
	}

	private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		// Only removal of the colony on this system's node triggers the move, with
		// returnToLastPosition set to true.
		if (colonizedStarSystem.Node == this.StarSystem.StarSystemNode && e.Action == CollectionChangeAction.Remove)
		{
			this.MoveToGalaxyOverviewViewLevel(true);
		}
	}

	private void Update()
	{
		if (this.Camera == null || this.StarSystem == null || AgeManager.IsMouseCovered)
		{
			return;
		}
		// While AgeManager reports the wheel as grabbed, scrolling changes nothing here.
		if (AgeManager.IsWheelGrabbed)
		{
			return;
		}
		float axis = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
		// A negative axis zooms out and a positive one zooms in; values within Mathf.Epsilon of
		// zero are ignored.
		if (Mathf.Abs(axis) > Mathf.Epsilon)
		{
			if (axis < 0f)
			{
				this.MoveToGalaxyOverviewViewLevel(false);
			}
			else
			{
				this.MoveToPlanetOverviewViewLevel();
			}
		}
	}

	private void UnselectAll()
	{
		ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
		if (cursorTargetService != null)
		{
			if (cursorTargetService.SelectedCursorTargets.Count > 0)
			{
				// Unselects the first target until none remain. If a call does not shrink the
				// list, the loop stops instead of spinning forever.
				while (cursorTargetService.SelectedCursorTargets.Count > 0)
				{
					int count = cursorTargetService.SelectedCursorTargets.Count;
					cursorTargetService.UnselectSilent(cursorTargetService.SelectedCursorTargets[0]);
					if (count <= cursorTargetService.SelectedCursorTargets.Count)
					{
						break;
					}
				}
			}
		}
	}

	private void MoveToGalaxyOverviewViewLevel(bool returnToLastPosition)
	{
		this.UnselectAll();
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			if (viewService.CurrentView != null)
			{
				GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
				if (galaxyView != null)
				{
					// The arguments are returnToLastPosition followed by the bound StarSystem.
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
					{
						returnToLastPosition,
						this.StarSystem
					});
				}
			}
		}
	}

	private void MoveToPlanetOverviewViewLevel()
	{
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			if (viewService.CurrentView != null)
			{
				GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
				if (galaxyView != null)
				{
					ICursorTargetService cursorTargetService = Services.GetService<ICursorTargetService>();
					// Zooming in requires the first highlighted cursor target to be a planet;
					// otherwise nothing happens.
					if (cursorTargetService != null && cursorTargetService.HighlightedCursorTargets != null && cursorTargetService.HighlightedCursorTargets.Count > 0 && cursorTargetService.HighlightedCursorTargets[0] is GalaxyPlanetCursorTarget)
					{
						GalaxyPlanetCursorTarget galaxyPlanetCursorTarget = cursorTargetService.HighlightedCursorTargets[0] as GalaxyPlanetCursorTarget;
						galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetOverview), new object[]
						{
							galaxyPlanetCursorTarget.GalaxyPlanet
						});
					}
				}
			}
		}
	}
}
