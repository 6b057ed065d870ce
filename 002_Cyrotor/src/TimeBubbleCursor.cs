/*
 * Galaxy cursor mode for placing a time bubble: it is activated with a definition name and
 * highlights a hovered star system or special node only when that node passes GetValidTarget. A
 * left click on a valid node posts an OrderCreateTimeBubble for the active player's empire and
 * switches back to GalaxyCursor; a right click switches back without posting. On entering targets,
 * the reasons a node is refused are collected into failureInfos and shown through the GUI service,
 * and both exit and deactivation clear the path renderer data and those failure infos.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;
using Cursor = Cyrotor.Unity.View.Cursor;

#endregion

public class TimeBubbleCursor : GalaxyCursor
{
    #region Fields

    /// <summary>
    /// Reused between hovers: OnCursorEnter clears it before GetValidTarget refills it.
    /// </summary>
    private readonly List<FailureInfo> failureInfos = new List<FailureInfo>();

    private GalaxyViewCameraController cameraController;
    /// <summary>
    /// Held only while the cursor is active: set on activation and cleared on deactivation.
    /// </summary>
    private Cyrotor.WeakReference<ICameraService> cameraService;

    #endregion

    #region Properties

    /// <summary>
    /// Set from the single activation parameter and sent in the order posted on a left click.
    /// </summary>
    public StaticString TimeBubbleDefinitionName { get; private set; }

    #endregion

    #region Methods

    public override bool ValidateHighlight(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        return GetValidTarget(new[] {cursorTarget}) != null;
    }

    /// <summary>
    /// Selection is always refused; this cursor acts only through clicks.
    /// </summary>
    public override bool ValidateSelection(Cyrotor.Unity.View.CursorTarget cursorTarget)
    {
        return false;
    }

    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            // Activation expects exactly one parameter, and its ToString becomes the definition
            // name.
            View.Assert(parameters.Length == 1);
            this.TimeBubbleDefinitionName = (StaticString) parameters[0].ToString();
            View.AssertNotNull(this.TimeBubbleDefinitionName);

            cameraService = Services.GetServiceWeakRef<ICameraService>();
            View.Assert(cameraService.Target != null && cameraService.IsAlive);

            this.cameraController = cameraService.Target.CameraController as GalaxyViewCameraController;
            // If the active camera controller is not a galaxy view controller, the cursor hands
            // back to GalaxyCursor at once.
            if (this.cameraController == null)
            {
                CursorService.ChangeCursor(typeof (GalaxyCursor), this);
            }
        }
        else
        {
            cameraService = null;
            cameraController = null;

            // Deactivation clears the same GUI and path state as OnCursorExit, so nothing stays on
            // screen after leaving this cursor.
            IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
            Game.AssertNotNull(pathRendererService);
            pathRendererService.ClearPathData();

            IGuiService guiService = Services.GetService<IGuiService>();
            Game.AssertNotNull(guiService);
            guiService.ClearFailureInfos();
        }
    }

    protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        if (mouseButton == MouseButton.Left)
        {
            // The node is checked again at click time, without collecting failure reasons.
            GameNode gameNode = GetValidTarget(cursorTargets);
            if (gameNode != null)
            {
                var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                View.AssertNotNull(playerControllerRepositoryService);

                // The order carries the empire index, the definition name and the node GUID; the
                // cursor then reverts to GalaxyCursor.
                var order = new OrderCreateTimeBubble(playerControllerRepositoryService.ActivePlayerController.Empire.Index, TimeBubbleDefinitionName, gameNode.GUID);
                playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                CursorService.ChangeCursor(typeof (GalaxyCursor), this);
            }
        }
        else if (mouseButton == MouseButton.Right)
        {
            CursorService.ChangeCursor(typeof (GalaxyCursor), this);
        }
    }

    protected override void OnCursorEnter(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        base.OnCursorEnter(cursorTargets);

        IGuiService guiService = Services.GetService<IGuiService>();
        Game.AssertNotNull(guiService);

        this.failureInfos.Clear();
        // The returned node is ignored here; only the failure reasons added to the list are used.
        GetValidTarget(cursorTargets, this.failureInfos);
        guiService.SetFailureInfos(this.failureInfos);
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

    /// <summary>
    /// Looks up the active player's empire and compares the node's visibility layer for that
    /// empire.
    /// </summary>
    private bool CanSeeSystem(GameNode gameNode)
    {
        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerControllerRepositoryService);

        var empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);

        // The node is rejected unless the active empire has at least Marked (partial) visibility on it.
        if (gameNode.Visibility[empire] < EntityVisibility.Layer.Marked)
            return false;

        return true;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failing one returns null, so each call adds at
    /// most one failure reason; when no node is hovered it returns null without adding any.
    /// </summary>
    private GameNode GetValidTarget(Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
    {
        GameNode gameNode = null;

        // If a star system and a special node are both hovered, the special node wins because it
        // is assigned second.
        GalaxyStarSystemCursorTarget firstHoveredGalaxyStarSystem = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (firstHoveredGalaxyStarSystem != null)
        {
            gameNode = firstHoveredGalaxyStarSystem.GalaxyStarSystem.Node;
        }
        GalaxySpecialNodeCursorTarget firstHoveredGalaxySpecialNode = this.GetFirstHoveredCursorTarget<GalaxySpecialNodeCursorTarget>(cursorTargets);
        if (firstHoveredGalaxySpecialNode != null)
        {
            gameNode = firstHoveredGalaxySpecialNode.GalaxySpecialNode.Node;
        }

        if (gameNode == null)
        {
            return null;
        }

        if (!CanSeeSystem(gameNode))
        {
            FailureInfo.Add(FailureFlags.NodeIsNotVisible, failureInfos);
            return null;
        }

        var timeBubbleRepositoryService = Services.GetService<ITimeBubbleRepositoryService>();
        Game.AssertNotNull(timeBubbleRepositoryService);
        IEnumerable<TimeBubble> timeBubbles = timeBubbleRepositoryService.GetTimeBubbles(gameNode.NodePosition);
        // The loop returns on its first element, so any existing bubble at the node's position
        // refuses the placement.
        foreach (TimeBubble timeBubble in timeBubbles)
        {
            FailureInfo.Add(FailureFlags.TimeBubbleAlreadyPresent, failureInfos);
            return null;
        }

        var departmentForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentForeignAffairs);

        int conditionTarget;
        // conditionTarget is filled by the foreign affairs check and passed along with the
        // diplomacy failure.
        if (!departmentForeignAffairs.CanPlaceTimeBubble(gameNode, out conditionTarget))
        {
            FailureInfo.Add(FailureFlags.TimeBubbleCannotBePlacedBecauseContextualDiplomacy, conditionTarget, failureInfos);
            return null;
        }

        return gameNode;
    }

    #endregion
}
