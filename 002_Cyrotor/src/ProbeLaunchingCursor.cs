/*
 * A galaxy cursor for aiming a probe launched from a fleet in orbit. Activation takes the fleet
 * from the first parameter and subscribes to its Teleported event. It then creates a preview on
 * the ProbeLaunchingRenderer, running from the orbit's galaxy node to the mouse. LateUpdate keeps
 * the preview's end point, radius, lifetime and speed in step with the mouse and the empire's
 * probe properties. A left click posts a launch-probe entity action toward the mouse, then counts
 * the remaining probe stock to either rebuild the preview or leave. Right click and a fleet
 * teleport also leave through SwitchToGalaxyCursor, and deactivation releases the preview and
 * unsubscribes.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

public class ProbeLaunchingCursor : GalaxyCursor
{
	private Cyrotor.WeakReference<ICameraService> cameraService;

	private Cyrotor.WeakReference<ProbeLaunchingRenderer> probeLaunchingRenderer;

	/// <summary>
	/// Position and status color of the orbit's galaxy node, cached on activation so that every
	/// re-created preview starts from the same place and color.
	/// </summary>
	private Vector3 originPosition;

	private int originStatusColorIndex;

	/// <summary>
	/// The current preview; null while none exists, which also stops LateUpdate from updating it.
	/// </summary>
	private ProbeLaunchingRenderer.ProbeLaunchingInstance probeLaunchingInstance;

	private GalaxyViewCameraController cameraController;

	/// <summary>
	/// Set from the activation parameters, and cleared together with its Teleported handler on
	/// deactivation.
	/// </summary>
	public Fleet ProbeOriginFleet
	{
		get;
		private set;
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		// Updates only while a preview exists and the camera is in galaxy view; the empire's
		// properties are read again each frame, so the preview follows any change in them.
		if (probeLaunchingInstance != null && cameraService.Target.CameraController is GalaxyViewCameraController)
		{
			float visionRange = ProbeOriginFleet.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
			float probeSpeed = ProbeOriginFleet.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.ProbeSpeed);
			float probeLifetime = ProbeOriginFleet.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.ProbeBaseLifetime);
			Vector3 endPos = (cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			probeLaunchingInstance.EndPos = endPos;
			probeLaunchingInstance.Radius = visionRange;
			probeLaunchingInstance.LifeTime = probeLifetime;
			probeLaunchingInstance.Speed = probeSpeed;
		}
	}

	/// <summary>
	/// Nothing is highlighted or selected while aiming; only clicks are handled.
	/// </summary>
	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		return false;
	}

	/// <summary>
	/// If the fleet still exists and a visible docking slot holds it, that slot is selected;
	/// otherwise the cursor changes to GalaxyCursor.
	/// </summary>
	public void SwitchToGalaxyCursor()
	{
		if (ProbeOriginFleet != null && !ProbeOriginFleet.Destroyed)
		{
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(visibleDockingSlotRepositoryService);
			DockingSlotCursorTarget dockingSlotWithFleet = visibleDockingSlotRepositoryService.GetDockingSlotWithFleet(ProbeOriginFleet);
			if (dockingSlotWithFleet != null)
			{
				ICursorService selectionCursorService = Services.GetService<ICursorService>();
				View.AssertNotNull(selectionCursorService);
				selectionCursorService.Select(dockingSlotWithFleet);
				return;
			}
		}
		CursorService.ChangeCursor(typeof(GalaxyCursor), this);
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			// The code below uses ProbeOriginFleet, so activation expects a Fleet as the first
			// parameter.
			if (parameters.Length >= 1 && parameters[0] is Fleet)
			{
				ProbeOriginFleet = (parameters[0] as Fleet);
				ProbeOriginFleet.Teleported += Fleet_Teleported;
			}
			cameraService = Services.GetServiceWeakRef<ICameraService>();
			Gui.Assert(cameraService.Target != null && cameraService.IsAlive);
			cameraController = (cameraService.Target.CameraController as GalaxyViewCameraController);
			// Aiming needs the galaxy view camera; otherwise the cursor falls back to GalaxyCursor
			// before any preview is created.
			if (cameraController == null)
			{
				CursorService.ChangeCursor(typeof(GalaxyCursor), this);
				return;
			}
			probeLaunchingRenderer = Services.GetServiceWeakRef<ProbeLaunchingRenderer>();
			Gui.Assert(probeLaunchingRenderer.Target != null && probeLaunchingRenderer.IsAlive);
			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			// A fleet that is not in orbit, or an orbit with no galaxy entity, gets an error log
			// and no preview, and the cursor stays active without one.
			if (!ProbeOriginFleet.Position.IsInOrbit)
			{
				Gui.LogError("Fleet has to be docked to launch a probe.");
				return;
			}
			GameObject value;
			GameNode orbit = ProbeOriginFleet.Position.GetOrbit();
			if (!galaxyEntityFactoryService.TryGetValue(orbit.GUID, out value))
			{
				Gui.LogError("GalaxyEntity(Star system) #{0} Not Found.", orbit.GUID);
				return;
			}
			GalaxyNode component = value.GetComponent<GalaxyNode>();
			View.AssertNotNull(component);
			originPosition = component.Position;
			originStatusColorIndex = component.StatusColorIndex;
			float probeVisionRange = ProbeOriginFleet.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
			Vector3 endPos = cameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			// The preview starts at the orbit node, points at the current mouse position, and is
			// drawn in grey with the empire's probe vision range as its radius.
			probeLaunchingInstance = probeLaunchingRenderer.Target.CreateProbeLaunchingInstance(originPosition, endPos, probeVisionRange, originStatusColorIndex, Color.grey);
		}
		else
		{
			// Releases the preview with black and unsubscribes from the fleet, so that a later
			// teleport cannot switch cursors, then drops the references.
			if (probeLaunchingInstance != null)
			{
				probeLaunchingRenderer.Target.ReleaseProbeLaunchingInstance(probeLaunchingInstance, Color.black);
			}
			if (ProbeOriginFleet != null)
			{
				ProbeOriginFleet.Teleported -= Fleet_Teleported;
				ProbeOriginFleet = null;
			}
			probeLaunchingInstance = null;
			cameraService = null;
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		bool leaveCursor = false;
		if (mouseButton == MouseButton.Left)
		{
			// Left clicks are ignored while the camera is not in galaxy view.
			if (!(cameraService.Target.CameraController is GalaxyViewCameraController))
			{
				return;
			}
			Vector3 mouseWorldPosition = cameraController.InterpolateMousePositionOnWorldPlane(Input.mousePosition);
			// The action receives only a unit direction from the fleet to the mouse, not the
			// clicked point; for example, a click 30 units east of the fleet gives (1,0,0).
			Vector3 normalized = (mouseWorldPosition - (Vector3)ProbeOriginFleet.GalaxyPosition).normalized;
			EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(LaunchProbeFleetAction.ActionDefinitionReference);
			View.AssertNotNull(entityActionDefinition);
			EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(ProbeOriginFleet, new object[1] { normalized });
			// The order is posted only when the context builds and the action can execute; the
			// stock count below runs either way.
			if (entityActionContext != null && entityActionDefinition.CanBeExecuted(ProbeOriginFleet, entityActionContext))
			{
				IAudioService audioService = Services.GetService<IAudioService>();
				View.AssertNotNull(audioService);
				audioService.Post2DEvent(1988358484u);
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				View.AssertNotNull(playerControllerRepositoryService);
				Order order = new OrderEntityAction(ProbeOriginFleet.Empire.Index, entityActionDefinition, ProbeOriginFleet, entityActionContext);
				playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			}
			DepartmentOfTheTreasury departmentOfTheTreasury = ProbeOriginFleet.Empire.GetAgency<DepartmentOfTheTreasury>();
			View.AssertNotNull(departmentOfTheTreasury);
			// Sums the probe stock of every ship including the hero, flooring each value first;
			// for example, ships holding 1.6 and 0.4 give 1 + 0 = 1.
			float probeStock = 0f;
			foreach (Ship shipsIncludingHero in ProbeOriginFleet.ShipsIncludingHero)
			{
				if (departmentOfTheTreasury.TryGetResourceStockValue(shipsIncludingHero, DepartmentOfTheTreasury.Resources.ShipProbe, out var value))
				{
					probeStock += Mathf.Floor(value);
				}
			}
			// A total of one probe or fewer ends aiming; with two or more the cursor stays for
			// another launch.
			leaveCursor = (Math.Abs(probeStock) <= 1f);
			// The used preview is released with white and, when aiming continues, replaced by a
			// fresh one from the cached origin.
			if (probeLaunchingInstance != null)
			{
				probeLaunchingRenderer.Target.ReleaseProbeLaunchingInstance(probeLaunchingInstance, Color.white);
				probeLaunchingInstance = null;
				if (!leaveCursor)
				{
					InstanciateProbLaunchingInstance();
				}
			}
		}
		else if (mouseButton == MouseButton.Right)
		{
			leaveCursor = true;
		}
		if (leaveCursor)
		{
			SwitchToGalaxyCursor();
		}
	}

	/// <summary>
	/// Casts the camera controller without a check, so it expects the galaxy view camera and the
	/// origin cached during activation.
	/// </summary>
	private void InstanciateProbLaunchingInstance()
	{
		float probeVisionRange = ProbeOriginFleet.Empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.ProbeVisionRange);
		Vector3 endPos = (cameraService.Target.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(Input.mousePosition);
		probeLaunchingInstance = probeLaunchingRenderer.Target.CreateProbeLaunchingInstance(originPosition, endPos, probeVisionRange, originStatusColorIndex, Color.grey);
	}

	/// <summary>
	/// A teleported fleet no longer matches the cached origin, so aiming ends through
	/// SwitchToGalaxyCursor.
	/// </summary>
	private void Fleet_Teleported(object sender, EventArgs e)
	{
		SwitchToGalaxyCursor();
	}
}
