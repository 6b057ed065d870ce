/*
 * A galaxy cursor for picking a star system as the target of the pirate attack diplomatic action.
 * On activation it loads the action definition and the galaxy camera controller, and it falls back
 * to the plain GalaxyCursor when the camera is not a galaxy view. On deactivation it drops those
 * references and clears path and failure overlays. GetValidTarget is the shared check: it takes
 * the first hovered star system and asks the action definition whether the active player's empire
 * can execute the action there, optionally collecting failure reasons. Highlighting, hover
 * feedback and left clicks all go through it, so it depends on OnCursorActivate having loaded
 * actionDefinition first.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;

public class PirateMarkCursor : GalaxyCursor
{
	/// <summary>
	/// Weak reference to the camera service, taken on activation and cleared on deactivation.
	/// </summary>
	private Cyrotor.WeakReference<ICameraService> cameraService;

	/// <summary>
	/// When this is null after activation, the cursor switches back to GalaxyCursor.
	/// </summary>
	private GalaxyViewCameraController cameraController;

	/// <summary>
	/// GetValidTarget and OnCursorClick dereference this, so it must be loaded by OnCursorActivate
	/// before any target check.
	/// </summary>
	private EntityActionDefinition actionDefinition;

	/// <summary>
	/// Reused buffer of failure reasons, cleared and refilled on each cursor enter and then handed
	/// to the GUI service.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		// Wraps the single target in a one-element array so that highlighting uses the same
		// validation as clicks, without collecting failure reasons.
		return GetValidTarget(new Cyrotor.Unity.View.CursorTarget[1] { cursorTarget }, null) != null;
	}

	public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
	{
		// Nothing is ever selected with this cursor; clicks are handled in OnCursorClick.
		return false;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			actionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackSystemPirateDiplomaticAction.ActionDefinitionReference);
			cameraService = Services.GetServiceWeakRef<ICameraService>();
			// Asserts that the camera service exists and is alive before its controller is read.
			View.Assert((cameraService.Target != null) && cameraService.IsAlive);
			this.cameraController = (cameraService.Target.CameraController as GalaxyViewCameraController);
			// Targeting needs the galaxy view camera; in any other camera mode the cursor hands
			// back to GalaxyCursor and skips the activation sound.
			if (this.cameraController == null)
			{
				CursorService.ChangeCursor(typeof(GalaxyCursor), this);
				return;
			}
		}
		else
		{
			// Clearing the references keeps a later activation from using a stale definition or
			// camera, and the path and failure overlays left by hovering are removed.
			actionDefinition = null;
			cameraService = null;
			this.cameraController = null;
			IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
			Game.AssertNotNull(pathRendererService);
			pathRendererService.ClearPathData();
			IGuiService guiService = Services.GetService<IGuiService>();
			Game.AssertNotNull(guiService);
			guiService.ClearFailureInfos();
		}
		// Reached on deactivation and on a successful activation, but not when activation falls
		// back to GalaxyCursor.
		Gui.PlaySound(3747960307u);
	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		// Right click cancels targeting; any button other than left is ignored.
		if (mouseButton == MouseButton.Right)
		{
			CursorService.ChangeCursor(typeof(GalaxyCursor), this);
			return;
		}
		if (mouseButton != MouseButton.Left)
		{
			return;
		}
		// Validates again at click time, without collecting failure reasons.
		StarSystemNode validTarget = GetValidTarget(cursorTargets, null);
		if (validTarget == null)
		{
			return;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(playerControllerRepositoryService);
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		// The context is rebuilt and checked before posting, and the cursor returns to
		// GalaxyCursor only once the order is posted; a failing check leaves the cursor active.
		EntityActionContext entityActionContext = actionDefinition.BuildEntityActionContext(empire, new object[1] { validTarget });
		if (actionDefinition.CanBeExecuted(empire, entityActionContext))
		{
			Order order = new OrderEntityAction(empire.Index, actionDefinition, empire, entityActionContext);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			Gui.PlaySound(2635548046u);
			CursorService.ChangeCursor(typeof(GalaxyCursor), this);
		}
	}

	protected override void OnCursorEnter(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);
		IGuiService guiService = Services.GetService<IGuiService>();
		Game.AssertNotNull(guiService);
		// Clearing first keeps reasons from the previous hover out of the list; the returned node
		// is ignored because only the collected reasons are shown.
		failureInfos.Clear();
		GetValidTarget(cursorTargets, failureInfos);
		guiService.SetFailureInfos(failureInfos);
	}

	protected override void OnCursorExit(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);
		IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
		Game.AssertNotNull(pathRendererService);
		pathRendererService.ClearPathData();
		IGuiService guiService = Services.GetService<IGuiService>();
		Game.AssertNotNull(guiService);
		guiService.ClearFailureInfos();
	}

	private bool CanSeeSystem(GameNode gameNode)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(playerControllerRepositoryService);
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		// Returns false when the active empire's visibility of the node is below Sighted, and true
		// at Sighted or any higher layer.
		if (gameNode.Visibility[empire] < EntityVisibility.Layer.Sighted)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the hovered star system node only when the active player's empire can execute the
	/// action against it; returns null when no star system target is hovered or the check fails,
	/// and appends the reasons to failureInfos when a list is given.
	/// </summary>
	private StarSystemNode GetValidTarget(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
	{
		GalaxyStarSystemCursorTarget firstHoveredCursorTarget = GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
		if (firstHoveredCursorTarget == null)
		{
			return null;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(playerControllerRepositoryService);
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		View.AssertNotNull(empire);
		StarSystemNode starSystemNode = firstHoveredCursorTarget.GalaxyStarSystem.StarSystemNode;
		View.AssertNotNull(starSystemNode);
		EntityActionContext entityActionContext = actionDefinition.BuildEntityActionContext(empire, new object[1] { starSystemNode });
		if (!actionDefinition.CanBeExecuted(empire, entityActionContext, failureInfos))
		{
			return null;
		}
		return starSystemNode;
	}
}
