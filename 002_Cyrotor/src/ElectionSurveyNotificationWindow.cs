/*
 * Shows an election survey as a pie chart of support per politics, beside a table of support
 * lines, and keeps hover highlighting in sync between the two. Refresh rebuilds parallel lists
 * from the survey's scores and skips zero scores, so pie sector i and availableGuiPolitics[i]
 * describe the same politics. SpecificUpdate polls the chart's hovered sector and, when it
 * changes, updates the tooltip and highlights the matching line. Hovering a line works the other
 * way through HighlightPolitics. A failed survey hides the chart.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class ElectionSurveyNotificationWindow : SimpleDescriptionNotificationWindow
{
    public PieChart PieChart;

    public Transform PoliticalSupportLinePrefab;

    public AgeTransform PoliticalSupportLinesTable;

    public AgeTooltip PieChartTooltip;

    private AgePrimitiveViewport pieChartViewport;

    private NotificationElectionSurvey notificationElectionSurvey;

    /// <summary>
    /// Politics with a non-zero score, in pie sector order; this list is the index bridge between
    /// the chart and the table.
    /// </summary>
    private readonly List<GuiPolitics> availableGuiPolitics = new List<GuiPolitics>();

    /// <summary>
    /// Parallel lists handed to PieChart.SetContent; entry i of each list belongs to the same
    /// sector.
    /// </summary>
    private readonly List<string> pieChartKeys = new List<string>();

    private readonly List<float> pieChartValues = new List<float>();

    private readonly List<Texture2D> pieChartIcons = new List<Texture2D>();

    private readonly List<Color> pieChartColors = new List<Color>();

    /// <summary>
    /// Support value per politics, read by BindPoliticalSupportLine. Each politics must occur once
    /// per refresh, since Add throws on a duplicate key.
    /// </summary>
    private Dictionary<GuiPolitics, float> supportByPolitics = new Dictionary<GuiPolitics, float>();

    /// <summary>
    /// Last hovered sector seen by SpecificUpdate; -1 means none.
    /// </summary>
    private int currentOverrolledSectorIndex = -1;

    /// <summary>
    /// Points both views at the named politics. It sets the chart's hovered sector to that
    /// politics' index, or -1 when no entry matches, then sends a mouse enter to the matching line
    /// and a mouse leave to every other line. Because HoverSectorIndex changes here, the next
    /// SpecificUpdate calls back with the same name; that call leaves the index unchanged, so the
    /// exchange settles.
    /// </summary>
    public void HighlightPolitics(StaticString politicsName = null)
    {
        this.PieChart.HoverSectorIndex = this.GetPoliticsPieChartIndex(politicsName);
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

    #region Methods

    protected override void OnBeginShow(bool instant)
    {
        this.notificationElectionSurvey = this.GuiNotification as NotificationElectionSurvey;
        Gui.AssertNotNull(this.notificationElectionSurvey);
        base.OnBeginShow(instant);
    }

    /// <summary>
    /// Caches the chart's viewport after the base load and keeps it hidden until Refresh decides
    /// whether to show it.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.pieChartViewport = this.PieChart.GetComponentInChildren<AgePrimitiveViewport>();
        this.pieChartViewport.AgeTransform.Visible = false;
    }

    protected override void Refresh()
    {
        base.Refresh();
        // The chart lists are cleared even for a failed survey, so no stale sectors remain.
        this.pieChartKeys.Clear();
        this.pieChartValues.Clear();
        this.pieChartIcons.Clear();
        this.pieChartColors.Clear();
        if (this.notificationElectionSurvey.SurveyFailed)
        {
            this.pieChartViewport.AgeTransform.Visible = false;
            this.PieChart.AgeTransform.Visible = false;
        }
        else
        {
            this.pieChartViewport.AgeTransform.Visible = true;
            this.PieChart.AgeTransform.Visible = true;
            this.availableGuiPolitics.Clear();
            this.supportByPolitics.Clear();
            foreach (KeyValuePair<StaticString, float> enumerateScoresPerPolitic in this.notificationElectionSurvey.EnumerateScoresPerPolitics())
            {
                // Only an exact zero fails this test, since float.Epsilon is the smallest positive
                // float. For example, scores A 0.6, B 0 and C 0.4 give two sectors, with A at
                // index 0 and C at index 1.
                if (System.Math.Abs(enumerateScoresPerPolitic.Value) >= float.Epsilon)
                {
                    // Skip zero-sized pie chart sections
                    GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(enumerateScoresPerPolitic.Key);
                    this.availableGuiPolitics.Add(guiPolitics);
                    this.supportByPolitics.Add(guiPolitics, enumerateScoresPerPolitic.Value);

                    // Then prepare it for the pie chart
                    pieChartKeys.Add(enumerateScoresPerPolitic.Key);
                    pieChartValues.Add(enumerateScoresPerPolitic.Value);
                    pieChartIcons.Add(Gui.GetTexture(enumerateScoresPerPolitic.Key, "Small"));
                    pieChartColors.Add(Gui.GetColor(enumerateScoresPerPolitic.Key));
                }
            }

            // The bottom margin is the description group's margin plus its height, which keeps the
            // chart clear of the description.
            this.PieChart.AgeTransform.PixelMarginBottom = this.DescriptionGroup.PixelMarginBottom + this.DescriptionGroup.Height;

            // Update the pie chart content
            this.PieChart.SetContent(this.pieChartValues, this.pieChartKeys, this.pieChartIcons, this.pieChartColors);
            this.PoliticalSupportLinesTable.ReserveChildren(this.availableGuiPolitics.Count, this.PoliticalSupportLinePrefab, "PoliticalSupportLine");
            this.PoliticalSupportLinesTable.RefreshChildrenIList(this.availableGuiPolitics, this.BindPoliticalSupportLine);
            this.PoliticalSupportLinesTable.ArrangeChildren();
        }
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (this.PieChart == null)
        {
            return;
        }

        if (this.currentOverrolledSectorIndex != this.PieChart.HoverSectorIndex)
        {
            this.currentOverrolledSectorIndex = this.PieChart.HoverSectorIndex;
            this.OnOverrolledSectorIndexChanged();
        }
    }

    private void BindPoliticalSupportLine(AgeTransform tableItem, GuiPolitics guiPolitics, int index)
    {
        PoliticalSupportLine component = tableItem.GetComponent<PoliticalSupportLine>();
        if (component != null)
        {
            component.BindSupport(guiPolitics, this.supportByPolitics[guiPolitics], base.gameObject);
        }
    }

    /// <summary>
    /// For an in-range index, the tooltip is pointed at the hovered politics and that politics is
    /// highlighted. Any other index, including -1 for no hover, clears the highlights and releases
    /// the tooltip data.
    /// </summary>
    private void OnOverrolledSectorIndexChanged()
    {
        if (this.currentOverrolledSectorIndex >= 0 && this.currentOverrolledSectorIndex < this.availableGuiPolitics.Count)
        {
            GuiPolitics guiPolitics = this.availableGuiPolitics[this.currentOverrolledSectorIndex];
            this.PieChartTooltip.Class = guiPolitics.TooltipClass;
            this.PieChartTooltip.Content = guiPolitics.Name;
            this.PieChartTooltip.Target = guiPolitics;
            this.HighlightPolitics(guiPolitics.Name);
        }
        else
        {
            this.HighlightPolitics(null);
            this.PieChartTooltip.ReleaseData();
        }
    }

    private void OnMouseEnter(PoliticalSupportLine politicalSupportLine)
    {
        this.HighlightPolitics(politicalSupportLine.GuiPolitics.Name);
    }

    private void OnMouseLeave(PoliticalSupportLine politicalSupportLine)
    {
        this.HighlightPolitics(null);
    }

    /// <summary>
    /// Linear search returning the sector index of the named politics, or -1 when none matches.
    /// </summary>
    private int GetPoliticsPieChartIndex(StaticString politicsName = null)
    {
        for (int i = 0; i < this.availableGuiPolitics.Count; ++i)
        {
            if (this.availableGuiPolitics[i].Name == politicsName)
            {
                return i;
            }
        }

        return -1;
    }

    #endregion
}
