/*
 * Manages one ConstellationLabel per constellation on the galaxy map. It creates or reuses the
 * labels when a game is created and releases them when the game ends. Each pass asks the culling
 * service which constellations are on screen and sets every label's CulledIn flag. It then shows
 * or hides each label by exploration state, positions it from the camera, and spreads apart labels
 * whose constellations sit close together. Layer changes from the layer service go to the shown
 * labels, and hovering a label highlights the links of its constellation's nodes. Services are
 * held through weak references: the camera in Load, and the others in OnGameCreated.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;

public class ConstellationLabelsWindow : GuiWindow
{
    /// <summary>
    /// This is the per-neighbour weight scale used in RefreshPositionOverride.
    /// </summary>
    public float InterLabelsDissociationFactor = 0.05f;
    /// <summary>
    /// Constellations closer than this distance, in galaxy coordinates, push each other's labels
    /// apart.
    /// </summary>
    public float MinimalDistance = 60;
    /// <summary>
    /// When true, every visibility pass recomputes the position overrides, whatever the count of
    /// explored constellations.
    /// </summary>
    public bool ForcePositionRecalculation;
    public Transform ConstellationLabelPrefab;

    private WeakReference<ICameraService> cameraService;
    private WeakReference<IGalaxyEntityCullingService> galaxyEntityCullingService;
    private WeakReference<ILayerService> privateLayerService;
    private WeakReference<IConstellationStatusManagementService> weakConstellationStatusManager;
    /// <summary>
    /// Labels are reused across games, and entries are added only when a game has more
    /// constellations than existing labels. MarkLabelsCulling walks this list in step with a sorted
    /// result, so it matches labels correctly only when their constellations run in ascending GUID
    /// order.
    /// </summary>
    private List<ConstellationLabel> constellationLabels = new List<ConstellationLabel>();
    private MajorEmpire lookingEmpire;
    /// <summary>
    /// This list is handed out when the culling service returns nothing. It is never filled, so it
    /// can be shared.
    /// </summary>
    private List<IGalaxyEntityWithCulling> emptyListOfCulledInGalaxyEntities = new List<IGalaxyEntityWithCulling>();
    private StaticString currentLayerDescriptor;
    private Vector3 previousCameraPosition = Vector3.zero;
    /// <summary>
    /// Holds the number of player-explored constellations counted when overrides were last
    /// recomputed. It is reset to zero on create and release so that the first pass recomputes.
    /// </summary>
    private int visibleLabelsCount;
    private bool gameHasBeenReleased;


    #region Public properties

    public MajorEmpire LookingEmpire
    {
        get
        {
            return this.lookingEmpire;
        }

        private set
        {
            this.lookingEmpire = value;
        }
    }

    public StaticString CurrentLayerDescriptor
    {
        get
        {
            return this.currentLayerDescriptor;
        }

        private set
        {
            this.currentLayerDescriptor = value;
        }
    }

    private WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.privateLayerService;
        }

        // Moves the LayerDescriptorChanged subscription to the new service. Assigning null only
        // unsubscribes.
        set
        {
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
            }

            this.privateLayerService = value;

            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
            }
        }
    }

    #endregion


    protected override IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>((serviceWeakRef) => this.cameraService = serviceWeakRef);
        yield break;
    }

    protected override void Unload()
    {
        this.cameraService = null;
        base.Unload();
    }

    /// <summary>
    /// With a status manager, each label binds to a status and subscribes to hover. Without one,
    /// labels bind to bare constellations, and they never raise hover events because IsMouseOver
    /// needs a status.
    /// </summary>
    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        yield return Gui.WaitForServiceThenAssignWeakRef<IConstellationStatusManagementService>((wkRef) => this.weakConstellationStatusManager = wkRef);

        IConstellationStatusManagementService constellationManager = this.weakConstellationStatusManager != null ? this.weakConstellationStatusManager.Target : null;
        if (constellationManager != null)
        {
            int index = 0;
            foreach (IConstellationOwnershipStatus status in constellationManager.ConstellationStatuses)
            {
                Constellation constellation = status.Constellation;

                if (index >= this.constellationLabels.Count)
                {
                    this.InstantiateLabel(constellation);
                }

                ConstellationLabel constellationLabel = this.constellationLabels[index];
                constellationLabel.BindConstellation(status);
                constellationLabel.Hide();
                constellationLabel.PositionOverride = null;
                // OnGameReleasing removes this handler, so each game creation must be paired with
                // a release to avoid double subscriptions.
                constellationLabel.OnConstellationHovered += this.Labels_OnConstellationHovered;

                index++;
            }
        }
        else
        {
            Galaxy galaxy = Gui.Game.Galaxy;

            for (int index = 0; index < galaxy.Constellations.Length; ++index)
            {
                Constellation constellation = galaxy.Constellations[index];

                if (index >= this.constellationLabels.Count)
                {
                    this.InstantiateLabel(constellation);
                }

                this.constellationLabels[index].BindConstellation(constellation);
                this.constellationLabels[index].Hide();
                this.constellationLabels[index].PositionOverride = null;
            }
        }
        

        // Until the culling service arrives, MarkLabelsCulling returns early and the labels keep
        // their CulledIn values.
        yield return Gui.WaitForServiceThenAssignWeakRef<IGalaxyEntityCullingService>((serviceWeakRef) => this.galaxyEntityCullingService = serviceWeakRef);
        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>((serviceWeakRef) => this.LayerService = serviceWeakRef);

        this.visibleLabelsCount = 0;
        this.gameHasBeenReleased = false;
    }

    protected override void OnGameReleasing()
    {
        for (int i = 0; i < this.constellationLabels.Count; i++)
        {
            this.constellationLabels[i].OnConstellationHovered -= this.Labels_OnConstellationHovered;
            this.constellationLabels[i].UnbindConstellation();
        }

        // Setting LayerService to null through the property unsubscribes from layer changes.
        this.LayerService = null;
        this.galaxyEntityCullingService = null;
        this.visibleLabelsCount = 0;
        // Once this flag is set, SpecificUpdate stops before touching the camera service.
        this.gameHasBeenReleased = true;
        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        // Marking every label culled out makes the following pass hide every label.
        this.MarkLabelsCulledOut();
        this.RefreshLabelsVisibilityAndPosition();
    }

    protected override void Refresh()
    {
        base.Refresh();
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
        this.RefreshLabelsContent();
    }

    protected override void SpecificUpdate()
    {
        //safety check for rare crash seen in battle tickets where cameraService is set to null and causes unhandled exception crash
        if (gameHasBeenReleased) { return; }

        base.SpecificUpdate();

        // Culling and positioning rerun only when the camera has moved. The exact vector
        // comparison treats any change as movement.
        Vector3 position = this.cameraService.Target.Camera.transform.position;
        if (this.previousCameraPosition == position)
        {
            return;
        }

        this.previousCameraPosition = position;
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
    }

    private void RefreshLabelsVisibilityAndPosition()
    {
        if (Gui.PlayerEmpire == null)
        {
            return;
        }

        int visibleLabels = 0;
        int galaxyConstellationCount = Gui.Game.Galaxy.Constellations.Length;
        // Explored constellations are counted only while the stored count is below the galaxy's
        // constellation count. For example, with 40 constellations, 12 stored and 13 now explored,
        // the overrides are recomputed and 13 is stored. Once all 40 are reached, recomputation
        // needs ForcePositionRecalculation.
        bool isSystemLabelAmountChanged = this.visibleLabelsCount < galaxyConstellationCount;

        for (int i = 0; i < this.constellationLabels.Count; i++)
        {
            ConstellationLabel constellationLabel = this.constellationLabels[i];
            Constellation constellation = constellationLabel.Constellation;
            EntityExploration constellationExploration = (constellation != null ? constellation.Exploration : null);

            // The count uses the player empire and ignores culling, so it measures exploration,
            // not what is on screen.
            if (isSystemLabelAmountChanged && constellationExploration != null && constellationExploration.GetState(Gui.PlayerEmpire) > EntityExploration.State.None)
            {
                visibleLabels++;
            }

            if (false == constellationLabel.CulledIn)
            {
                constellationLabel.Hide();
                continue;
            }

            // Visibility here uses LookingEmpire, which OnPlayerEmpireChanged sets.
            constellationLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
            if (constellationLabel.Shown)
            {
                // Only shown labels need their screen position updated.
                constellationLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
            }
        }

        // More than one explored label is needed, since a single label has no neighbour to move
        // away from.
        if (ForcePositionRecalculation || (isSystemLabelAmountChanged && this.visibleLabelsCount != visibleLabels && visibleLabels > 1))
        {
            this.visibleLabelsCount = visibleLabels;
            this.RefreshPositionOverride();
        }
    }

    /// <summary>
    /// Pushes each shown label away from shown neighbours closer than MinimalDistance in galaxy
    /// coordinates. Each neighbour's weight is min(factor * MinimalDistance / d, 1). Example:
    /// factor 0.05, MinimalDistance 60, d 20 gives 0.15; coincident points give 1. With s as the
    /// summed weights, the override becomes (p - s * sum(w * q)) / (1 - s) while s is below one;
    /// otherwise the override is cleared.
    /// </summary>
    private void RefreshPositionOverride()
    {
        for (int i = 0; i < this.constellationLabels.Count; i++)
        {
            ConstellationLabel constellationLabel = this.constellationLabels[i];

            if (constellationLabel.Shown == false)
            {
                continue;
            }

            // Distances use the constellation's own galaxy position, not an earlier override, so
            // repeated passes do not compound the offsets.
            Vector2 currentPosition = new Vector2(constellationLabel.Constellation.GalaxyPosition.X, constellationLabel.Constellation.GalaxyPosition.Y);
            Vector2 itemDissociationVector = Vector2.zero;
            float summedDistances = 0f;
            for (int j = 0; j < this.constellationLabels.Count; j++)
            {
                ConstellationLabel possibleOverLappingConstellationLabel = this.constellationLabels[j];
                if (i == j || possibleOverLappingConstellationLabel.Shown == false)
                {
                    continue;
                }

                Vector2 possibleOverlappingConstellationPosition = new Vector2(possibleOverLappingConstellationLabel.Constellation.GalaxyPosition.X, possibleOverLappingConstellationLabel.Constellation.GalaxyPosition.Y);

                float distance = Vector2.Distance(currentPosition, possibleOverlappingConstellationPosition);

                if (distance < this.MinimalDistance)
                {
                    float systemDissociationFactor = (float)Mathf.Min((this.InterLabelsDissociationFactor * (this.MinimalDistance / distance)), 1);

                    itemDissociationVector += systemDissociationFactor * possibleOverlappingConstellationPosition;
                    summedDistances += systemDissociationFactor;
                }
            }

            if (summedDistances < 1f)
            {
                // For example, with p=(0,0) and one neighbour at (20,0), the weight is 0.15 and
                // the weighted sum is (3,0). The result is (0 - 0.45, 0) / 0.85, about (-0.53, 0),
                // which moves the label away from the neighbour.
                constellationLabel.PositionOverride = (GalaxyPosition)((currentPosition - summedDistances * itemDissociationVector) / (1 - summedDistances));
            }
            else
            {
                constellationLabel.PositionOverride = null;
            }
            // The screen rect is refreshed at once because the anchor has just changed.
            constellationLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
        }
    }

    private void RefreshLabelsContent()
    {
        for (int index = 0; index < this.constellationLabels.Count; index++)
        {
            if (this.constellationLabels[index].Shown)
            {
                // Marking a shown label dirty makes it run its Refresh for recoloring, the tooltip
                // and the width.
                this.constellationLabels[index].Dirty = true;
            }
        }
    }

    private ConstellationLabel InstantiateLabel(Constellation constellation)
    {
        // The child's name joins the localized constellation name and its GUID. The Parent link
        // lets the label read CurrentLayerDescriptor when it is shown.
        string name = string.Format("ConstellationLabel_{0}_{1}", Gui.Localize(constellation.Name), constellation.GUID);
        ConstellationLabel constellationLabel = this.AgeTransform.InstantiateChild<ConstellationLabel>(this.ConstellationLabelPrefab, name);
        constellationLabel.Parent = this;
        this.constellationLabels.Add(constellationLabel);

        return constellationLabel;
    }

    private void MarkLabelsCulling()
    {
        if (this.galaxyEntityCullingService == null || this.galaxyEntityCullingService.IsAlive == false)
        {
            return;
        }

        List<IGalaxyEntityWithCulling> result;
        if (!this.galaxyEntityCullingService.Target.TryGetVisibleEntities<GalaxyConstellation>(out result))
        {
            // When no result, we expect to find or create an empty list of culled-in
            // System. This list should never be populated, thus it can be reused anytime.
            result = this.emptyListOfCulledInGalaxyEntities;
        }

        // The list is sorted in place, either the service's list or the shared empty one. Sorting
        // relies on the entities' own comparison giving the same GUID order as the labels.
        result.Sort();

        int resultIndex = 0, constellationLabelsIndex = 0;
        // This is a merge walk. For example, with result GUIDs [3,7] and labels [2,3,5,7,9]: 2 is
        // marked out, 3 in, 5 out and 7 in, and then the loop ends. Labels past the end of the
        // result, such as 9, keep their previous CulledIn. An empty result changes no label.
        while (resultIndex < result.Count && constellationLabelsIndex < this.constellationLabels.Count)
        {
            Constellation constellation = ((GalaxyConstellation)result[resultIndex]).Constellation;
            if (constellation.GUID == this.constellationLabels[constellationLabelsIndex].Constellation.GUID)
            {
                this.constellationLabels[constellationLabelsIndex].CulledIn = true;
                ++resultIndex;
                ++constellationLabelsIndex;
            }
            else if (constellation.GUID > this.constellationLabels[constellationLabelsIndex].Constellation.GUID)
            {
                this.constellationLabels[constellationLabelsIndex].CulledIn = false;
                ++constellationLabelsIndex;
            }
            else
            {
                // A result GUID smaller than the current label's GUID has no label at this point,
                // so it is logged and skipped.
                Gui.LogError("The culled-in Constellation '{0}' has no matching ConstellationLabel", new object[1] { constellation.Name });
                ++resultIndex;
            }
        }
    }

    private void MarkLabelsCulledOut()
    {
        for (int i = 0; i < this.constellationLabels.Count; i++)
        {
            this.constellationLabels[i].CulledIn = false;
        }
    }

    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // An empire that is not a major empire leaves LookingEmpire null and does not mark the
        // window dirty.
        this.LookingEmpire = (playerEmpire as MajorEmpire);
        if (this.LookingEmpire != null)
        {
            this.Dirty = true;
        }
    }

    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
        for (int i = 0; i < this.constellationLabels.Count; i++)
        {
            // Hidden labels skip this update and pick up CurrentLayerDescriptor when
            // ShowOrHideIfVisibleByEmpire shows them again.
            if (this.constellationLabels[i].Shown)
            {
                this.constellationLabels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
            }
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        // The window refresh dirties the shown labels, and their ComputeWidth reads the new
        // upscale factor.
        this.Dirty = true;
    }

    private void Labels_OnConstellationHovered(IConstellationOwnershipStatus constellationStatus, bool hovered)
    {
        if (constellationStatus == null)
        {
            return;
        }

        Constellation constellation = constellationStatus.Constellation;
        Empire owner = constellationStatus.GetMostExpandedEmpire();
        // The color comes from the most expanded empire, or mid grey when there is none.
        Color lineColor = owner != null ? owner.Color : new Color(0.5f, 0.5f, 0.5f, 1f);

        // Highlight the links of every node of the constellation
        foreach (var systemNode in constellation.GameNodes)
        {
            foreach (var link in systemNode.Links)
            {
                GalaxyLink galaxyLimk = GalaxyEntity.GetGalaxyEntity(link) as GalaxyLink;
                galaxyLimk.Highlight(hovered, hovered);
                LineToRender line = galaxyLimk.Line;
                line.Data = lineColor;
                // The w component is set after the color is copied, so it overrides the color's
                // alpha: 1 while hovered and 0 otherwise.
                line.Data.w = hovered ? 1f : 0f;
            }
        }
    }
}
