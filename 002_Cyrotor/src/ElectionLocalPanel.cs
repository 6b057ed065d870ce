/*
 * Shows, one council owner at a time, how the inspected empire's election representatives are
 * spread across politics. Show copies the domestic affairs council owners into a list,
 * ComputeCounts turns each owner into a StarSystemElectionInformation holding its own counts and
 * running totals, and Refresh draws the entry at currentStarSystemIndex. That index is shared by
 * the carousel, the graduations cursor, the galaxy overview and Refresh, and it is changed only by
 * MoveToPreviousSystem and MoveToNextSystem. A coroutine advances the index every 1.5 seconds
 * until it reaches the last owner, or until manual navigation or Hide clears
 * moveCarouselAutomatically.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Time = UnityEngine.Time;

public class ElectionLocalPanel : ElectionPanel
{
	#region Structs

    /// <summary>
    /// Snapshot for one council owner: its own representative count, the running total up to and
    /// including it, and per politics a pair of local and cumulated counts.
    /// </summary>
    private struct StarSystemElectionInformation
    {
        #region Constructor

        /// <summary>
        /// Keys come from the cumulated dictionary and are looked up in the local one, so both need
        /// the same keys; ComputeCounts seeds both from the whole politics database. Counts are
        /// copied into new arrays because the caller reuses and clears both dictionaries for the
        /// next owner. Example: local {A:2, B:0} with cumulated {A:5, B:3} gives [(A,[2,5]),
        /// (B,[0,3])].
        /// </summary>
        public StarSystemElectionInformation(int localRepresentativesCount, int cumulatedRepresentativesCount, Dictionary<PoliticsDefinition, int> localRepresentativesByPolitics, Dictionary<PoliticsDefinition, int> cumulatedRepresentativesByPolitics)
        {
            this.LocalRepresentativesCount = localRepresentativesCount;
            this.CumulatedRepresentativesCount = cumulatedRepresentativesCount;
            this.PoliticsWithLocalScoresAndCumulatedScores = new List<KeyValuePair<PoliticsDefinition, int[]>>();
            foreach (KeyValuePair<PoliticsDefinition, int> politicsRepresentatives in cumulatedRepresentativesByPolitics)
            {
                KeyValuePair<PoliticsDefinition, int[]> value = new KeyValuePair<PoliticsDefinition, int[]>(politicsRepresentatives.Key, new int[2]);
                value.Value[0] = localRepresentativesByPolitics[politicsRepresentatives.Key];
                value.Value[1] = cumulatedRepresentativesByPolitics[politicsRepresentatives.Key];
                this.PoliticsWithLocalScoresAndCumulatedScores.Add(value);
            }
        }

        #endregion

        #region Public Variables

        public int LocalRepresentativesCount;

        /// <summary>
        /// Sum of RepresentativesCount over this owner and every owner before it in list order.
        /// </summary>
        public int CumulatedRepresentativesCount;

        /// <summary>
        /// Array index 0 holds the owner's own count for the politics and index 1 holds the running
        /// total.
        /// </summary>
        public List<KeyValuePair<PoliticsDefinition, int[]>> PoliticsWithLocalScoresAndCumulatedScores;

        #endregion
    }

	#endregion

	#region Public variables

    public Transform PoliticsCumulativeSupportGaugePrefab;

    public Transform ElectionSystemGraduationPrefab;

    public Transform SystemRepresentativeItemPrefab;

    public AgeTransform PoliticsCumulativeSupportGaugesTable;

    public AgePrimitiveLabel StarSystemNameLabel;

    public AgePrimitiveLabel StarSystemIndexLabel;

    public AgeTransform SystemRepresentativeTable;

    public AgePrimitiveLabel TotalElectorsValue;

    public AgeTransform PreviousRepresentativesGauge;

    public AgeTransform SystemRepresentativesGauge;

    public AgeTransform RemainingRepresentativesGauge;

    public AgeTransform ElectionSystemGraduationsTable;

    public AgeModifierPosition ElectionSystemCursorModifierPosition;

    public AgeTransform PoliticsSupportGroup;

    public AgeTransform PreviousSystemButton;

    public AgeTransform NextSystemButton;

	#endregion

	#region Private variables

    /// <summary>
    /// Seconds MoveCarousel waits before each automatic step.
    /// </summary>
    private const float DurationBetweenCarouselMoves = 1.5f;

    private List<StarSystemElectionInformation> starSystemElectionInformations = new List<StarSystemElectionInformation>();

    /// <summary>
    /// Scratch maps reused by ComputeCounts: the cumulated one keeps growing across owners, and the
    /// local one is reset for each owner.
    /// </summary>
    private Dictionary<PoliticsDefinition, int> cumulatedScoreByPolitics = new Dictionary<PoliticsDefinition, int>();

    private Dictionary<PoliticsDefinition, int> localScoreByPolitics = new Dictionary<PoliticsDefinition, int>();

    private List<ICouncilOwner> councilOwners;

    private int currentStarSystemIndex;

    private ElectorOverviewDisplay systemViewRenderer;

    private ElectorOverviewSystemsView systemView;

    private ElectionGalaxyOverview galaxyOverview;

    /// <summary>
    /// Rebuilt on each Refresh with only the politics that have at least one representative at the
    /// current owner.
    /// </summary>
    private List<Pair<PoliticsDefinition, int>> representativesCounts = new List<Pair<PoliticsDefinition, int>>();

    /// <summary>
    /// Cleared by manual navigation and by Hide; MoveCarousel checks it before every automatic
    /// step.
    /// </summary>
    private bool moveCarouselAutomatically = true;

    private ElectionModalWindow electionModalWindow;

    /// <summary>
    /// Largest PopulationCount among the owners, used to scale the graduation heights.
    /// </summary>
    private int maximumPopulationCount;

    /// <summary>
    /// Total representatives over all owners; this is the denominator for every gauge percentage.
    /// </summary>
    private int cumulatedRepresentativesCount;

	#endregion

	#region Properties

    /// <summary>
    /// Looks up the child component on first use and caches it, so later calls reuse the same
    /// instance.
    /// </summary>
    public ElectorOverviewDisplay SystemViewRenderer
    {
        get
        {
            if (this.systemViewRenderer == null)
            {
                this.systemViewRenderer = base.GetComponentInChildren<ElectorOverviewDisplay>();
            }
            return this.systemViewRenderer;
        }
    }

    public ElectorOverviewSystemsView SystemView
    {
        get
        {
            if (this.systemView == null)
            {
                this.systemView = base.GetComponentInChildren<ElectorOverviewSystemsView>();
            }
            return this.systemView;
        }
    }

    public ElectionGalaxyOverview GalaxyOverview
    {
        get
        {
            if (this.galaxyOverview == null)
            {
                this.galaxyOverview = base.GetComponentInChildren<ElectionGalaxyOverview>();
            }
            return this.galaxyOverview;
        }
    }

	#endregion

	#region Public methods

    /// <summary>
    /// Order matters here: councilOwners must be filled before ComputeCounts, and ComputeCounts
    /// must succeed before the index, graduations and cursor are set. Any missing agency or an
    /// empty list hides the panel at once, so Refresh never indexes an empty list.
    /// </summary>
    public override void Show(ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
    {
        base.Show(onGuiReady, args);
        this.electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
        Gui.AssertNotNull(this.electionModalWindow);
        DepartmentOfTheInterior inspectedDepartmentOfTheInterior = this.electionModalWindow.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
        if (inspectedDepartmentOfTheInterior == null)
        {
            Gui.LogError("Empire {0} does not contain any DepartmentOfTheInterior", new object[]
            {
                this.electionModalWindow.InspectedEmpire.Name
            });
            this.Hide(true);
            return;
        }
        DepartmentOfDomesticAffairs domesticAffairs = this.electionModalWindow.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        if (domesticAffairs == null)
        {
            Gui.LogError("Empire {0} does not contain any DepartmentOfDomesticAffairs", new object[]
            {
                this.electionModalWindow.InspectedEmpire.Name
            });
            this.Hide(true);
            return;
        }
        this.councilOwners = new List<ICouncilOwner>();
        foreach (ICouncilOwner councilOwner in domesticAffairs.CouncilOwners)
        {
            this.councilOwners.Add(councilOwner);
        }
        if (this.councilOwners.Count <= 0)
        {
            this.Hide(true);
            return;
        }
        this.ComputeCounts();
        if (this.starSystemElectionInformations.Count <= 0)
        {
            this.Hide(true);
            return;
        }
        this.currentStarSystemIndex = 0;
        this.ShowSystemView(inspectedDepartmentOfTheInterior);
        // One graduation per owner, each one sized by RefreshElectionSystemGraduation from
        // population.
        this.ElectionSystemGraduationsTable.ReserveChildren(this.councilOwners.Count, this.ElectionSystemGraduationPrefab, "SystemGraduation");
        this.ElectionSystemGraduationsTable.RefreshChildrenIList<ICouncilOwner>(this.councilOwners, new AgeTransform.RefreshTableItem<ICouncilOwner>(this.RefreshElectionSystemGraduation));
        // The graduations are arranged, centred and measured before a child's X is read, so the
        // cursor lands on the first owner's final position.
        this.ElectionSystemGraduationsTable.ArrangeChildren(false);
        this.ElectionSystemGraduationsTable.CenterOnParentHorizontally();
        this.ElectionSystemGraduationsTable.ComputeExtents(0f, 0f);
        AgeTransform extends = this.ElectionSystemCursorModifierPosition.AgeTransform;
        // Places the cursor centre directly, without animation; Refresh later animates it from
        // this X.
        extends.CenterX = this.ElectionSystemGraduationsTable.X + this.ElectionSystemGraduationsTable.Children[this.currentStarSystemIndex].X;
        this.GalaxyOverview.BuildGalaxy(this.electionModalWindow.InspectedEmpire);
        this.GalaxyOverview.Show();
        this.UpdateGalaxyOverviewSystemToShow();
        base.Dirty = true;
        // The flag is set before the coroutine starts, so showing the panel again restarts
        // automatic play even after a manual move had stopped it.
        this.moveCarouselAutomatically = true;
        UnityCoroutine.StartCoroutine(this, this.MoveCarousel(), Gui.CoroutineExceptionCb);
        Gui.PlaySound(3489468507u);
    }

    /// <summary>
    /// Clearing the flag makes MoveCarousel stop at its next check, after the current wait ends.
    /// Show also calls this on its early exits, before councilOwners is assigned.
    /// </summary>
    public override void Hide(bool instant)
    {
        base.Hide(instant);
        this.moveCarouselAutomatically = false;
        this.electionModalWindow = null;
        this.councilOwners = null;
        this.SystemViewRenderer.Hide();
        this.GalaxyOverview.Hide();
        base.Dirty = false;
    }

    #endregion

	#region Protected methods

    /// <summary>
    /// Hide only hides the galaxy overview; its content is cleared here, once hiding has finished.
    /// </summary>
    protected override void OnEndHide()
    {
        base.OnEndHide();
        if (this.GalaxyOverview != null)
        {
            this.GalaxyOverview.Clear();
        }
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Relies on ComputeCounts having produced one entry per council owner, with the same order
        // as councilOwners.
        StarSystemElectionInformation starSystemElectionInformation = this.starSystemElectionInformations[this.currentStarSystemIndex];
        this.PoliticsCumulativeSupportGaugesTable.ReserveChildren(starSystemElectionInformation.PoliticsWithLocalScoresAndCumulatedScores.Count, this.PoliticsCumulativeSupportGaugePrefab, "PoliticsCumulativeSupportGauge");
        this.PoliticsCumulativeSupportGaugesTable.RefreshChildrenIList<KeyValuePair<PoliticsDefinition, int[]>>(starSystemElectionInformation.PoliticsWithLocalScoresAndCumulatedScores, new AgeTransform.RefreshTableItem<KeyValuePair<PoliticsDefinition, int[]>>(this.BindPoliticsCumulativeSupportGauge));
        this.PoliticsCumulativeSupportGaugesTable.ArrangeChildren(false);
        this.PoliticsCumulativeSupportGaugesTable.CenterOnParentHorizontally();
        Gui.Assert(this.currentStarSystemIndex < this.councilOwners.Count);
        // The running total includes the current owner.
        int representativesCountUpToSystem = starSystemElectionInformation.CumulatedRepresentativesCount;
        // A colonized system shows its localized name and a mothership shows its GuiShip title;
        // any other owner type leaves the previous text.
        ColonizedStarSystem colonizedStarSystem = this.councilOwners[this.currentStarSystemIndex] as ColonizedStarSystem;
        if (colonizedStarSystem != null)
        {
            AgePrimitiveLabel starSystemNameLabel = this.StarSystemNameLabel;
            string localizedName = colonizedStarSystem.LocalizedName;
            starSystemNameLabel.Text = localizedName;
        }
        else
        {
            Mothership mothership = this.councilOwners[this.currentStarSystemIndex] as Mothership;
            if (mothership != null)
            {
                GuiShip guiShip = new GuiShip(mothership);
                AgePrimitiveLabel nameLabel = this.StarSystemNameLabel;
                string title = guiShip.Title;
                nameLabel.Text = title;
            }
        }
        // The index is shown 1-based, so the first owner of three reads as 1 of 3.
        this.StarSystemIndexLabel.Text = Gui.Localize("%StarSystemIndexOfTotalTitle", new object[]
        {
            Gui.HighlightText((this.currentStarSystemIndex + 1).ToString()),
            Gui.HighlightText(this.councilOwners.Count.ToString())
        });
        this.representativesCounts.Clear();
        for (int i = 0; i < starSystemElectionInformation.PoliticsWithLocalScoresAndCumulatedScores.Count; i++)
        {
            KeyValuePair<PoliticsDefinition, int[]> politicsScores = starSystemElectionInformation.PoliticsWithLocalScoresAndCumulatedScores[i];
            if (politicsScores.Value[0] > 0)
            {
                this.representativesCounts.Add(new Pair<PoliticsDefinition, int>(politicsScores.Key, politicsScores.Value[0]));
            }
        }
        this.SystemRepresentativeTable.ReserveChildren(this.representativesCounts.Count, this.SystemRepresentativeItemPrefab, "Item");
        this.SystemRepresentativeTable.RefreshChildrenIList<Pair<PoliticsDefinition, int>>(this.representativesCounts, new AgeTransform.RefreshTableItem<Pair<PoliticsDefinition, int>>(this.RefreshRepresentativesItems));
        this.SystemRepresentativeTable.ArrangeChildren(false);
        this.SystemRepresentativeTable.CenterOnParentVertically();
        this.TotalElectorsValue.Text = this.cumulatedRepresentativesCount.ToString();
        Gui.Assert(this.cumulatedRepresentativesCount >= representativesCountUpToSystem);
        // Example: the owners have 5, 8 and 7 representatives, so the total is 20; at index 1 the
        // running total is 13 and the local count is 8. previous = round(100*5/20) = 25 and upTo =
        // round(100*13/20) = 65, so the gauges span 0–25, 25–65 and 65–100. A segment under 1% is
        // hidden, and the remaining one is hidden above 99%. With a total of 0 the gauges keep
        // their earlier values.
        if (this.cumulatedRepresentativesCount > 0)
        {
            // The cast to float happens before the division, which avoids integer division
            // truncating the ratio to 0.
            float previousPercent = Mathf.Round(100f * ((representativesCountUpToSystem - (float)starSystemElectionInformation.LocalRepresentativesCount) / this.cumulatedRepresentativesCount));
            float upToSystemPercent = Mathf.Round(100f * (representativesCountUpToSystem / (float)this.cumulatedRepresentativesCount));
            this.PreviousRepresentativesGauge.PercentRight = previousPercent;
            this.SystemRepresentativesGauge.PercentLeft = previousPercent;
            this.SystemRepresentativesGauge.PercentRight = upToSystemPercent;
            this.RemainingRepresentativesGauge.PercentLeft = upToSystemPercent;
            this.PreviousRepresentativesGauge.Visible = (previousPercent >= 1f);
            this.SystemRepresentativesGauge.Visible = (upToSystemPercent - previousPercent >= 1f);
            this.RemainingRepresentativesGauge.Visible = (upToSystemPercent <= 99f);
        }
        // Animates from the cursor's current X to the graduation's X minus half the cursor width,
        // which centres the cursor on that graduation.
        this.ElectionSystemCursorModifierPosition.StartX = this.ElectionSystemCursorModifierPosition.AgeTransform.X;
        this.ElectionSystemCursorModifierPosition.EndX = this.ElectionSystemGraduationsTable.X + this.ElectionSystemGraduationsTable.Children[this.currentStarSystemIndex].X - this.ElectionSystemCursorModifierPosition.AgeTransform.Width * 0.5f;
        this.ElectionSystemCursorModifierPosition.StartAnimation();
        // Navigation is disabled when there is only one owner.
        this.PreviousSystemButton.Enable = (this.councilOwners.Count > 1);
        this.NextSystemButton.Enable = (this.councilOwners.Count > 1);
    }

    #endregion

	#region Private methods

    /// <summary>
    /// Each item gets a politics name and that politics' representative count at the current owner;
    /// its tooltip follows the mouse.
    /// </summary>
    private void RefreshRepresentativesItems(AgeTransform child, Pair<PoliticsDefinition, int> value, int index)
    {
        SystemRepresentativeItem component = child.GetComponent<SystemRepresentativeItem>();
        Gui.AssertNotNull(component);
        component.AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.MouseCurrent;
        component.Refresh(value.First.Name, value.Second, null);
    }

    /// <summary>
    /// For each owner in list order, this resets the local map, counts one per representative in
    /// both maps, and snapshots both. Each representative's Politics must be a database key, or the
    /// increment throws. Example: owner A has two X representatives and owner B has one X and two
    /// Y. A gives local 2, cumulated 2, X [2,2], Y [0,0]. B gives local 3, cumulated 5, X [1,3], Y
    /// [2,2].
    /// </summary>
    private void ComputeCounts()
    {
        this.maximumPopulationCount = 0;
        this.starSystemElectionInformations.Clear();
        this.cumulatedRepresentativesCount = 0;
        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(true);
        PoliticsDefinition[] values = database.GetValues();
        this.cumulatedScoreByPolitics.Clear();
        for (int i = 0; i < values.Length; i++)
        {
            this.cumulatedScoreByPolitics.Add(values[i], 0);
        }
        for (int j = 0; j < this.councilOwners.Count; j++)
        {
            this.maximumPopulationCount = Mathf.Max(this.maximumPopulationCount, this.councilOwners[j].PopulationCount);
            // The total uses the council's RepresentativesCount, while the per-politics counts
            // come from iterating Representatives.
            this.cumulatedRepresentativesCount += this.councilOwners[j].GetCouncil().RepresentativesCount;
            this.localScoreByPolitics.Clear();
            for (int k = 0; k < values.Length; k++)
            {
                this.localScoreByPolitics.Add(values[k], 0);
            }
            foreach (Representative representative in this.councilOwners[j].GetCouncil().Representatives)
            {
                this.localScoreByPolitics[representative.Politics]++;
                this.cumulatedScoreByPolitics[representative.Politics]++;
            }
            this.starSystemElectionInformations.Add(new StarSystemElectionInformation(this.councilOwners[j].GetCouncil().RepresentativesCount, this.cumulatedRepresentativesCount, this.localScoreByPolitics, this.cumulatedScoreByPolitics));
        }
    }

    /// <summary>
    /// Fills the gauge over a range of 0 to the overall total with two values: representatives from
    /// earlier owners (cumulated minus local), then the current owner's. Example: [2,5] with a
    /// total of 20 gives 3 and 2. The gauge is visible only for politics in the senate's available
    /// politics.
    /// </summary>
    private void BindPoliticsCumulativeSupportGauge(AgeTransform tableItem, KeyValuePair<PoliticsDefinition, int[]> politicsWithLocalScoreAndCumulatedScore, int index)
    {
        PoliticsCumulativeSupportGauge component = tableItem.GetComponent<PoliticsCumulativeSupportGauge>();
        if (component != null)
        {
            PoliticsDefinition key = politicsWithLocalScoreAndCumulatedScore.Key;
            ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(key.Name);
            component.PoliticsIconImage.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
            component.PoliticsIconImage.TintColor = extendedGuiElement.Color;
            component.Gauge.Refresh(0f, this.cumulatedRepresentativesCount, politicsWithLocalScoreAndCumulatedScore.Value[1] - politicsWithLocalScoreAndCumulatedScore.Value[0], politicsWithLocalScoreAndCumulatedScore.Value[0]);
            component.AgeTransform.Visible = this.electionModalWindow.DepartmentOfDomesticAffairs.Senate.AvailablePolitics.Contains(key);
        }
    }

    /// <summary>
    /// Height is proportional to the owner's share of the largest population, with a minimum of 2.
    /// Example: population 50, maximum 200 and item height 40 give 10. If every population is zero,
    /// 0/0 is NaN and Mathf.Max returns 2.
    /// </summary>
    private void RefreshElectionSystemGraduation(AgeTransform tableItem, ICouncilOwner councilOwner, int index)
    {
        AgePrimitiveImage componentInChildren = tableItem.GetComponentInChildren<AgePrimitiveImage>();
        if (componentInChildren != null)
        {
            float populationRatio = councilOwner.PopulationCount / (float)this.maximumPopulationCount;
            componentInChildren.AgeTransform.Height = Mathf.Max(tableItem.Height * populationRatio, 2f);
        }
    }

    /// <summary>
    /// Wraps from the first owner to the last and slides the carousel left.
    /// </summary>
    private void MoveToPreviousSystem()
    {
        this.currentStarSystemIndex--;
        if (this.currentStarSystemIndex < 0)
        {
            this.currentStarSystemIndex = this.councilOwners.Count - 1;
        }
        this.SystemView.ShowSystem(this.currentStarSystemIndex, ElectorOverviewSystemsView.CarouselDirection.Left);
        Gui.PlaySound(1492715362u);
        this.UpdateGalaxyOverviewSystemToShow();
        base.Dirty = true;
    }

    /// <summary>
    /// Wraps from the last owner to the first. The extra sound plays only during automatic play.
    /// </summary>
    private void MoveToNextSystem()
    {
        this.currentStarSystemIndex++;
        if (this.currentStarSystemIndex >= this.councilOwners.Count)
        {
            this.currentStarSystemIndex = 0;
        }
        this.SystemView.ShowSystem(this.currentStarSystemIndex, ElectorOverviewSystemsView.CarouselDirection.Right);
        Gui.PlaySound(1492715362u);
        if (this.moveCarouselAutomatically)
        {
            Gui.PlaySound(4095162936u);
        }
        this.UpdateGalaxyOverviewSystemToShow();
        base.Dirty = true;
    }

    /// <summary>
    /// Ignored while the cursor animation runs, so the index cannot change mid-animation. A manual
    /// move stops automatic play until the next Show.
    /// </summary>
    private void OnPreviousSystemCb(GameObject obj = null)
    {
        if (this.ElectionSystemCursorModifierPosition.IsRunning)
        {
            return;
        }
        this.moveCarouselAutomatically = false;
        this.MoveToPreviousSystem();
    }

    private void OnNextSystemCb(GameObject obj = null)
    {
        if (this.ElectionSystemCursorModifierPosition.IsRunning)
        {
            return;
        }
        this.moveCarouselAutomatically = false;
        this.MoveToNextSystem();
    }

    /// <summary>
    /// Hands control back through the stored ready callback with no arguments, then reports
    /// tutorial step 2 for the player empire.
    /// </summary>
    private void OnNextStepCb(GameObject obj = null)
    {
        if (this.onGuiReady != null)
        {
            this.onGuiReady(new object[0]);
        }
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.Notify(new EventTutorial_ElectionStepValidated(Gui.PlayerEmpire, 2));
        }
    }

    /// <summary>
    /// The carousel content must be built before InitViewWith selects the starting index.
    /// </summary>
    private void ShowSystemView(DepartmentOfTheInterior departmentOfTheInterior)
    {
        this.SystemView.BuildCarouselContent(this.councilOwners);
        this.SystemViewRenderer.Show();
        this.SystemView.InitViewWith(this.currentStarSystemIndex);
    }

    /// <summary>
    /// Polls Time.time each frame until 1.5 seconds pass, then checks the flag again, because Hide
    /// or manual navigation may clear it during the wait. It stops at the last owner, so automatic
    /// play never wraps. With three owners it moves to index 1 after about 1.5 s and to index 2
    /// after about 3 s, then ends at about 4.5 s.
    /// </summary>
    private IEnumerator MoveCarousel()
    {
        while (this.moveCarouselAutomatically)
        {
            float startTime = Time.time;
            while (Time.time - startTime < ElectionLocalPanel.DurationBetweenCarouselMoves)
            {
                yield return null;
            }
            if (!this.moveCarouselAutomatically)
            {
                yield break;
            }
            if (this.currentStarSystemIndex >= this.councilOwners.Count - 1)
            {
                yield break;
            }
            this.MoveToNextSystem();
        }
        yield break;
    }

    /// <summary>
    /// A mothership moves the map focus only while attached, and then to the node of its exploited
    /// system; a detached one leaves the previous focus. Any owner that is not a mothership is
    /// expected to be a ColonizedStarSystem.
    /// </summary>
    private void UpdateGalaxyOverviewSystemToShow()
    {
        if (this.GalaxyOverview == null)
        {
            return;
        }
        Gui.AssertNotNull(this.councilOwners);
        Gui.Assert(this.currentStarSystemIndex >= 0);
        Gui.Assert(this.currentStarSystemIndex < this.councilOwners.Count);
        ICouncilOwner councilOwner = this.councilOwners[this.currentStarSystemIndex];
        Mothership mothership = null;
        ColonizedStarSystem colonizedStarSystem = councilOwner as ColonizedStarSystem;
        if ((mothership = (councilOwner as Mothership)) != null)
        {
            if (mothership.IsAttached)
            {
                Gui.AssertNotNull(mothership.ExploitedStarSystem);
                this.GalaxyOverview.ShowSystem(mothership.ExploitedStarSystem.Node);
            }
        }
        else
        {
            Gui.AssertNotNull(colonizedStarSystem);
            this.GalaxyOverview.ShowSystem(colonizedStarSystem.Node);
        }
    }

	#endregion
}
