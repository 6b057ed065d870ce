/*
 * Shows how an empire's senate, or a single colonized star system, splits its representatives
 * among politics, as a pie chart beside a scrolling table of support lines. Bind wraps the source
 * in a GuiPoliticalAssembly and marks the panel dirty. Refresh then rebuilds the assembly's lists
 * sorted by representative count, fills the pie chart and the table in that same order, and shows
 * the total. SpecificUpdate watches the pie chart's hovered sector each frame and turns changes
 * into tooltip updates and highlight messages to the client window. Load must run before either
 * Bind overload, because Bind and Unbind use the viewport that Load looks up.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PoliticalAssemblyPanel : GuiPanel
{
    #region Inspector Properties

    public Transform PoliticalSupportLinePrefab;
    public AgeTransform PoliticalSupportLinesTable;
    public AgeControlScrollView PoliticalSupportLinesScrollView;
    public PieChart PoliticalSupportPieChart;
    public AgeTooltip PieChartTooltip;
    public AgePrimitiveLabel TotalRepresentativesCount;
    public AgeTransform TooltipAnchor;
    public AgeTransform HighlightContainer;
    public AgeTooltipAnchorMode TooltipAnchorMode = AgeTooltipAnchorMode.Inherit;

    #endregion

    #region Instance Properties

    public GuiPoliticalAssembly PoliticalAssembly
    {
        get;
        private set;
    }

    /// <summary>
    /// Backing field for EndTurnService. Assign through the property, never directly, so that the
    /// state-change handler stays attached to exactly one service.
    /// </summary>
    private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;
    private Cyrotor.WeakReference<IEndTurnService> EndTurnService
    {
        get { return this.privateEndTurnService; }
        // Detaches the handler from the old service before swapping, then attaches it to the new
        // one. Unbind sets this to null, so a service kept alive elsewhere stops dirtying an
        // unbound panel.
        set
        {
            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
                this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
                this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
        }
    }

    private float PoliticalUnlockFrameY
    {
        // Height of the whole table of lines, in upscaled pixels. For example, a 40-unit line
        // prefab with 5 politics at upscale 1.5 gives 40 × 5 × 1.5 = 300.
        get
        {
            float sizeY = this.PoliticalSupportLinePrefab.GetComponent<AgeTransform>().Height * this.PoliticalAssembly.AvailableGuiPolitics.Count;
            sizeY *= AgeUtils.CurrentUpscaleFactor();

            return sizeY;
        }
    }

    #endregion
    
    #region Instance Fields

    private AgePrimitiveViewport pieChartViewport;

    private readonly List<float> pieChartValues = new List<float>();
    private readonly List<string> pieChartTitles = new List<string>();
    private readonly List<Texture2D> pieChartIcons = new List<Texture2D>();
    private readonly List<Color> pieChartColors = new List<Color>();

    /// <summary>
    /// Hover index last seen on the pie chart. It starts at -1, meaning no sector, so the first
    /// real hover counts as a change.
    /// </summary>
    private int currentOverrolledSectorIndex = -1;

    #endregion

    #region Unity Properties

    private GuiWindow Client
    {
        get;
        set;
    }

    #endregion

    #region Bind and Unbind Methods

    /// <summary>
    /// Each Bind adds one click subscription on the 3D pie chart and Unbind removes one, so the
    /// calls must pair up or a slice click will be handled more than once.
    /// </summary>
    public void Bind(Senate senate, GuiWindow client)
    {
        this.Client = client;

        this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();

        this.PoliticalAssembly = new GuiPoliticalAssembly(senate);
        // Flushes the old slices so the previous source's data is not shown until Refresh fills
        // the chart again.
        this.PoliticalSupportPieChart.FlushContent();
        this.PoliticalSupportPieChart.PieChart3D.OnMouseClick += this.OnClickPieSlice;
        this.PoliticalSupportPieChart.AgeTransform.Visible = true;
        this.pieChartViewport.AgeTransform.Visible = true;
        this.Dirty = true;
    }

    public void Bind(ColonizedStarSystem colonizedStarSystem, GuiWindow client)
    {
        this.Client = client;

        this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();

        // The colonized-system constructor also resolves the owning empire's senate, but
        // GuiPoliticalAssembly.Refresh prefers the system path whenever a system is set.
        this.PoliticalAssembly = new GuiPoliticalAssembly(colonizedStarSystem);
        this.PoliticalSupportPieChart.FlushContent();
        this.PoliticalSupportPieChart.PieChart3D.OnMouseClick += this.OnClickPieSlice;
        this.PoliticalSupportPieChart.AgeTransform.Visible = true;
        this.pieChartViewport.AgeTransform.Visible = true;
        this.Dirty = true;
    }

    public void Unbind()
    {
        this.PoliticalSupportPieChart.PieChart3D.OnMouseClick -= this.OnClickPieSlice;
        this.EndTurnService = null;
        this.Client = null;
        this.PoliticalAssembly = null;
        this.PoliticalSupportPieChart.AgeTransform.Visible = false;
        this.pieChartViewport.AgeTransform.Visible = false;
    }

    /// <summary>
    /// Drives the same highlight from outside, for example when another window highlights a
    /// politics. A name that matches no available politics gives sector index -1, and every line
    /// receives MouseLeave.
    /// </summary>
    public void HighlightPoliticsScoreAndPieSlice(StaticString politicsName = null)
    {
        this.PoliticalSupportPieChart.HoverSectorIndex = this.GetPoliticsPieChartIndex(politicsName);

        // Passing true includes inactive children, so lines that are hidden but reserved also get
        // their hover state reset.
        foreach (PoliticalSupportLine politicalSupportLine in this.PoliticalSupportLinesTable.GetChildren<PoliticalSupportLine>(true))
        {
            if (politicalSupportLine.GuiPolitics.Name == politicsName)
            {
                politicalSupportLine.HoverArea.MouseEnter(AgeManager.Instance.Cursor);
            }
            else
            {
                politicalSupportLine.HoverArea.MouseLeave(AgeManager.Instance.Cursor);
            }
        }
    }
    #endregion

    #region Unity Methods

    public override void Load()
    {
        base.Load();

        this.pieChartViewport = this.PoliticalSupportPieChart.GetComponentInChildren<AgePrimitiveViewport>();
        this.pieChartViewport.AgeTransform.Visible = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // All lines are unbound first, so when the assembly is gone nothing stays bound to stale
        // politics before the panel hides.
        foreach (PoliticalSupportLine child in this.PoliticalSupportLinesTable.GetChildren<PoliticalSupportLine>(true))
        {
            child.Unbind();
        }

        if (this.PoliticalAssembly == null)
        {
            this.Hide(true);
            return;
        }

        // Sorting before the pie chart and the table are filled keeps sector index i and table row
        // i pointing at the same AvailableGuiPolitics entry, which the hover and click handlers
        // rely on.
        this.PoliticalAssembly.Refresh(GuiPoliticalAssembly.SortingMethod.RepresentativesCount);

        this.RefreshPieChart();

        // Makes sure one line exists per politics, creating them from the prefab when needed.
        // RefreshChildrenIList then binds each line to its entry through BindPoliticalSupportLine.
        this.PoliticalSupportLinesTable.ReserveChildren(this.PoliticalAssembly.AvailableGuiPolitics.Count, this.PoliticalSupportLinePrefab, "PoliticalSupportLine");
        this.PoliticalSupportLinesTable.RefreshChildrenIList<GuiPolitics>(this.PoliticalAssembly.AvailableGuiPolitics, this.BindPoliticalSupportLine);
        this.PoliticalSupportLinesTable.ArrangeChildren(false);

        // Called after ArrangeChildren so that the scroll view measures the table's new size.
        this.PoliticalSupportLinesScrollView.OnPositionRecomputed();

        this.TotalRepresentativesCount.Text = this.PoliticalAssembly.RepresentativesCount.ToString();
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        if (this.PoliticalSupportPieChart == null)
            return;

        // Polls the hovered sector every frame but reacts only on a transition, so the tooltip and
        // client messages are not resent while the mouse stays on one slice.
        if (this.currentOverrolledSectorIndex != this.PoliticalSupportPieChart.HoverSectorIndex)
        {
            this.currentOverrolledSectorIndex = this.PoliticalSupportPieChart.HoverSectorIndex;
            this.OnOverrolledSectorIndexChanged();
        }
    }
    #endregion

    #region Instance Methods

    private void RefreshPieChart()
    {
        this.pieChartValues.Clear();
        this.pieChartTitles.Clear();
        this.pieChartIcons.Clear();
        this.pieChartColors.Clear();

        // Each slice's value is that politics' share of all representatives. With 3 of 12
        // representatives, it adds 3 / 12f = 0.25. A politics with no entry in
        // RepresentativesCountByPolitics keeps representatives at 0 and gets an empty slice.
        for (int i = 0; i < this.PoliticalAssembly.AvailableGuiPolitics.Count; i++)
        {
            GuiPolitics guiPolitics = this.PoliticalAssembly.AvailableGuiPolitics[i];
            int representatives = 0;
            this.PoliticalAssembly.RepresentativesCountByPolitics.TryGetValue(guiPolitics, out representatives);

            this.pieChartValues.Add(representatives / this.PoliticalAssembly.RepresentativesCount);
            this.pieChartTitles.Add(guiPolitics.Title);
            this.pieChartIcons.Add(guiPolitics.GetImage(Gui.ImageSize.Small));
            this.pieChartColors.Add(guiPolitics.Color);
        }

        // The four lists are reused across refreshes and passed as a whole, so their entries line
        // up by index with AvailableGuiPolitics.
        this.PoliticalSupportPieChart.SetContent(this.pieChartValues, this.pieChartTitles, this.pieChartIcons, this.pieChartColors);
    }

    private void OnOverrolledSectorIndexChanged()
    {
        // Checks the hovered index against the current list, because -1 means no sector and the
        // list may have changed since the chart was built.
        if (this.currentOverrolledSectorIndex >= 0 && this.currentOverrolledSectorIndex < this.PoliticalAssembly.AvailableGuiPolitics.Count)
        {
            GuiPolitics selectedGuiPolitics = this.PoliticalAssembly.AvailableGuiPolitics[this.currentOverrolledSectorIndex];

            this.PieChartTooltip.Class = selectedGuiPolitics.TooltipClass;
            this.PieChartTooltip.Content = selectedGuiPolitics.Name;
            this.PieChartTooltip.Target = selectedGuiPolitics;
            this.PieChartTooltip.Anchor = this.TooltipAnchor;
            this.PieChartTooltip.AnchorMode = this.TooltipAnchorMode;

            // Unity's SendMessage with the default option requires a receiver on the client
            // window's game object. Unlike the click messages below, these highlight messages
            // expect one to exist.
            this.Client.SendMessage("HighlightPolitics", selectedGuiPolitics.Name);
        }
        else
        {
            // Leaving every slice both clears the highlight and releases the tooltip data, so a
            // stale politics is not shown.
            this.Client.SendMessage("UnhighlightPolitics");

            this.PieChartTooltip.ReleaseData();
        }
    }

    private void OnMouseEnter(PoliticalSupportLine politicalSupportLine)
    {
        this.Client.SendMessage("HighlightPolitics", politicalSupportLine.GuiPolitics.Name);
    }

    private void OnMouseLeave(PoliticalSupportLine politicalSupportLine)
    {
        this.Client.SendMessage("UnhighlightPolitics");
    }

    private void OnClickPieSlice(Senate3DPieChart pieChart)
    {
        if (this.currentOverrolledSectorIndex >= 0 && this.currentOverrolledSectorIndex < this.PoliticalAssembly.AvailableGuiPolitics.Count)
        {
            // DontRequireReceiver lets a client window that doesn't handle politics clicks ignore
            // the message without an error.
            this.Client.SendMessage("OnClickPolitics", this.PoliticalAssembly.AvailableGuiPolitics[this.currentOverrolledSectorIndex], SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnClickSupportLine(PoliticalSupportLine politicalSupportLine)
    {
        this.Client.SendMessage("OnClickPolitics", politicalSupportLine.GuiPolitics, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Row callback for RefreshChildrenIList. It gives each line its politics, that politics'
    /// representative count (0 if absent) and this panel's game object, and points the line's
    /// tooltip at the panel's shared anchor.
    /// </summary>
    private void BindPoliticalSupportLine(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
    {
        PoliticalSupportLine politicalSupportLine = tableItem.GetComponent<PoliticalSupportLine>();
        if (politicalSupportLine != null)
        {
            int representatives = 0;
            this.PoliticalAssembly.RepresentativesCountByPolitics.TryGetValue(guiPolitics, out representatives);
            politicalSupportLine.BindRepresentatives(guiPolitics, representatives, this.gameObject);
            politicalSupportLine.Tooltip.Anchor = this.TooltipAnchor;
            politicalSupportLine.Tooltip.AnchorMode = this.TooltipAnchorMode;
        }
    }

    /// <summary>
    /// Linear search by name in the current sort order. The returned index is valid as a pie sector
    /// index only because RefreshPieChart used the same order. It returns -1 when nothing matches.
    /// </summary>
    private int GetPoliticsPieChartIndex(StaticString politicsName = null)
    {
        for (int i = 0; i < this.PoliticalAssembly.AvailableGuiPolitics.Count; i++)
        {
            if (this.PoliticalAssembly.AvailableGuiPolitics[i].Name == politicsName)
            {
                return i;
            }
        }

        return -1;
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Any game client state change only marks the panel dirty, so the assembly is rebuilt on the
    /// next refresh rather than in the event.
    /// </summary>
    void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        this.Dirty = true;
    }

    #endregion

    #region Nested Classes
    /// <summary>
    /// View model that flattens a senate or a star system into a list of politics plus per-politics
    /// support and representative counts.
    /// </summary>
    public class GuiPoliticalAssembly
    {
        public enum SortingMethod
        {
            Support,
            RepresentativesCount,
            None
        }

        public GuiPoliticalAssembly(Senate senate)
            : this()
        {
            this.Senate = senate;
        }

        public GuiPoliticalAssembly(ColonizedStarSystem colonizedStarSystem)
            : this()
        {
            this.ColonizedStarSystem = colonizedStarSystem;
            // Uses the senate of the system's owning empire, taken from its domestic affairs
            // department.
            this.Senate = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
        }

        /// <summary>
        /// Both comparers wrap the same dictionary instances created here. Refresh clears and
        /// refills these dictionaries instead of replacing them, so the comparers always sort by
        /// the latest values.
        /// </summary>
        private GuiPoliticalAssembly()
        {
            this.AvailableGuiPolitics = new List<GuiPolitics>();
            this.SupportByPolitics = new Dictionary<GuiPolitics, float>();
            this.RepresentativesCountByPolitics = new Dictionary<GuiPolitics, int>();
            this.PoliticsSupportComparer = new SenateScreen.PoliticsSupportComparer(this.SupportByPolitics);
            this.PoliticsRepresentativeComparer = new SenateScreen.PoliticsRepresentativeComparer(this.RepresentativesCountByPolitics);
        }

        public Senate Senate
        {
            get;
            private set;
        }

        public ColonizedStarSystem ColonizedStarSystem
        {
            get;
            private set;
        }

        public IComparer<GuiPolitics> PoliticsSupportComparer
        {
            get;
            private set;
        }

        public IComparer<GuiPolitics> PoliticsRepresentativeComparer
        {
            get;
            private set;
        }

        public List<GuiPolitics> AvailableGuiPolitics
        {
            get;
            private set;
        }

        public Dictionary<GuiPolitics, float> SupportByPolitics
        {
            get;
            private set;
        }

        public Dictionary<GuiPolitics, int> RepresentativesCountByPolitics
        {
            get;
            private set;
        }

        /// <summary>
        /// Kept as a float so that dividing an int count by it gives a fractional pie share rather
        /// than integer division.
        /// </summary>
        public float RepresentativesCount
        {
            get;
            private set;
        }

        /// <summary>
        /// SortingMethod.None leaves the list in the order the refresh method built it.
        /// RepresentativesCountByPolitics is cleared inside each refresh method, not here.
        /// </summary>
        public void Refresh(SortingMethod sortMethod)
        {
            this.AvailableGuiPolitics.Clear();
            this.SupportByPolitics.Clear();

            if (this.ColonizedStarSystem != null)
            {
                this.RefreshWithSystem();
            }
            else if (this.Senate != null)
            {
                this.RefreshWithSenate();
            }

            switch (sortMethod)
            {
                case SortingMethod.Support:
                    this.AvailableGuiPolitics.Sort(this.PoliticsSupportComparer);
                    break;
                case SortingMethod.RepresentativesCount:
                    this.AvailableGuiPolitics.Sort(this.PoliticsRepresentativeComparer);
                    break;
            }
        }

        private void RefreshWithSenate()
        {
            IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
            Gui.AssertNotNull(database);

            // Only politics with a positive score in the last election are listed and given a
            // support value. Names missing from the database are logged and skipped.
            foreach (ElectionSnapshot.PoliticalScore score in this.Senate.LastElectionSnapshot)
            {
                PoliticsDefinition politicsDefinition;
                if (!database.TryGetValue(score.PoliticsName, out politicsDefinition))
                {
                    Gui.LogError("Could not retrieve politics '{0}' from database.", score.PoliticsName);
                    continue;
                }
                if (score.Score > 0)
                {
                    GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicsDefinition.Name);
                    this.AvailableGuiPolitics.Add(guiPolitics);
                    this.SupportByPolitics.Add(guiPolitics, score.Score);
                }
            }

            this.RepresentativesCount = 0;
            // The total is summed over every council of the empire. The per-politics counts below
            // come from the senate's own representatives.
            foreach (Council council in this.Senate.Empire.GetAgency<DepartmentOfDomesticAffairs>().Councils)
            {
                this.RepresentativesCount += council.RepresentativesCount;
            }

            this.RepresentativesCountByPolitics.Clear();
            foreach (Representative representative in this.Senate.Representatives)
            {
                GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(representative.Politics.Name);
                if (!this.RepresentativesCountByPolitics.ContainsKey(guiPolitics))
                {
                    this.RepresentativesCountByPolitics.Add(guiPolitics, 0);
                }
                // Politics that hold seats are also put in the list, through AddOnce, so parties
                // with representatives can appear even when they won no score in the last
                // election.
                this.AvailableGuiPolitics.AddOnce(guiPolitics);
                this.RepresentativesCountByPolitics[guiPolitics] += 1;
            }
        }

        private void RefreshWithSystem()
        {
            float totalScore = 0;
            Dictionary<GuiPolitics, float> totalScoreByGuiPolitics = new Dictionary<GuiPolitics, float>();

            System.Collections.Generic.Dictionary<StaticString, Population> populations;
            // An exploited system reads populations from its mothership, and any other colonized
            // system uses its own.
            ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
            if (exploitedStarSystem != null)
            {
                populations = exploitedStarSystem.Mothership.PopulationsByAffinity;
            }
            else
            {
                populations = this.ColonizedStarSystem.PopulationsByAffinity;
            }

            foreach (KeyValuePair<StaticString, Population> populationEntry in populations)
            {
                PopulationStarSystem populationStarSystem = populationEntry.Value as PopulationStarSystem;
                // Each politics' score is weighted by population size and summed across
                // populations, matched by name. For example, A scoring 0.5 in a population of 4
                // and B scoring 1 in a population of 2 each add 2, so the total is 4.
                for (int i = 0; i < populationStarSystem.ActivePolitics.Count; i++)
                {
                    PopulationActivePolitics activePolitics = populationStarSystem.ActivePolitics[i];
                    GuiPolitics guiPolitics = this.AvailableGuiPolitics.FirstOrDefault(match => match.Name == activePolitics.Politics.Name);

                    if (guiPolitics == null)
                    {
                        guiPolitics = new GuiPolitics(activePolitics);
                        this.AvailableGuiPolitics.Add(guiPolitics);
                        totalScoreByGuiPolitics.Add(guiPolitics, (activePolitics.Score * populationStarSystem.Count));
                    }
                    else
                    {
                        totalScoreByGuiPolitics[guiPolitics] += (activePolitics.Score * populationStarSystem.Count);
                    }
                    totalScore += (activePolitics.Score * populationStarSystem.Count);
                }
            }

            foreach (var pair in totalScoreByGuiPolitics)
            {
                // Support becomes a fraction of the weighted total. In the example above, A and B
                // each get 2 / 4 = 0.5.
                this.SupportByPolitics.Add(pair.Key, pair.Value / totalScore);
            }

            this.RepresentativesCountByPolitics.Clear();
            Council council = this.ColonizedStarSystem.GetCouncil();
            foreach (Representative representative in council.Representatives)
            {
                GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(representative.Politics.Name);
                if (!this.RepresentativesCountByPolitics.ContainsKey(guiPolitics))
                {
                    this.RepresentativesCountByPolitics.Add(guiPolitics, 0);
                }
                this.RepresentativesCountByPolitics[guiPolitics]++;
            }
            // Unlike the senate path, the total here is the system council's own count, not a sum
            // over several councils.
            this.RepresentativesCount = council.RepresentativesCount;
        }
    }
    #endregion
}
