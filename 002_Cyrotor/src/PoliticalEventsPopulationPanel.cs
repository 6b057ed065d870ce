/*
 * Lists, for one selected politics, how each available politics relates to up to six distinct
 * populations of a star system, in a table with one fixed leading column and one generated column
 * per population. Bind stores the politics, the support dictionary and the list of available
 * politics, keeps the first population met for each name, and rebuilds the table's columns at
 * once. Refresh then either shows a placeholder label when no politics is selected, or builds one
 * row object per available politics and passes them to the table. The ShowAllEventsToggle decides
 * whether rows whose scores add up to zero are hidden. After each refresh or rebuild, two
 * highlight rectangles are laid over the table's first column and over the rest of it.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class PoliticalEventsPopulationPanel : GuiPanel
{
    #region Inspector Properties

    /// <summary>
    /// Number of leading columns kept from the table definition. The column right after them serves
    /// as the template for every generated population column.
    /// </summary>
    public static readonly int TableGuiElementStaticColumnsCount = 1;
    public static readonly int MaxPopulationCount = 6;

    public AgePrimitiveLabel NoPoliticsSelectedLabel;
    public AgeTransform MainContent;
    public GuiTable PopulationGuiTable;
    public AgeControlToggle ShowAllEventsToggle;
    public GuiHighlightBaseTarget EventHighlight;
    public GuiHighlightBaseTarget ImpactHighlight;

    #endregion

    #region Instance Fields

    private TableGuiElement tableGuiElement;

    private List<PopulationStarSystem> filteredPopulations = new List<PopulationStarSystem>();

    /// <summary>
    /// Rows handed to the GuiTable. They are kept as objects because the table's Refresh takes a
    /// list of object, and the list is cleared and refilled on each refresh.
    /// </summary>
    private List<object> politicsInfoByPopulationObjectList = new List<object>();

    #endregion

    #region Instance Properties

    public GuiPolitics SelectedGuiPolitics
    {
        get;
        set;
    }

    public List<GuiPolitics> AvailableGuiPolitics
    {
        get;
        set;
    }

    private Dictionary<GuiPolitics, float> SupportByPolitics
    {
        get;
        set;
    }

    private float Support
    {
        get;
        set;
    }

    private TableGuiElement TableGuiElement
    {
        // Looked up by name once, then cached. BuildPopulationGuiTable replaces the Columns of
        // this fetched element.
        get
        {
            if (this.tableGuiElement == null)
            {
                this.tableGuiElement = Gui.GetGuiElement("SystemPopulationPoliticsTable") as TableGuiElement;
            }

            return this.tableGuiElement;
        }
    }

    #endregion

    #region Bind and Unbind Methods

    public void Bind(GuiPolitics guiPolitics, Dictionary<GuiPolitics, float> supportByPolitics, System.Collections.ObjectModel.ReadOnlyCollection<PopulationStarSystem> populations, List<GuiPolitics> availableGuiPolitics)
    {
        this.SelectedGuiPolitics = guiPolitics;
        this.AvailableGuiPolitics = availableGuiPolitics;
        this.SupportByPolitics = supportByPolitics;
        // Uses the dictionary indexer, so guiPolitics must be a key of supportByPolitics or a
        // KeyNotFoundException is thrown.
        this.Support = supportByPolitics[guiPolitics];
        this.filteredPopulations.Clear();

        // Keeps only the first population for each name and stops at MaxPopulationCount. With
        // eight populations named A, A, B, C, D, E, F, G, the result is A, B, C, D, E, F.
        for (int i = 0; i < populations.Count && this.filteredPopulations.Count < PoliticalEventsPopulationPanel.MaxPopulationCount; i++)
        {
            if (!this.filteredPopulations.Any(match => match.Name == populations[i].Name))
            {
                this.filteredPopulations.Add(populations[i]);
            }
        }

        this.BuildPopulationGuiTable();
    }
    public void Unbind()
    {
        this.SelectedGuiPolitics = null;
        this.PopulationGuiTable.Unbind();
    }
    #endregion

    #region Unity Methods

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.PopulationGuiTable.BeginShow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.PopulationGuiTable.BeginHide();
    }

    protected override void OnEndHide()
    {
        this.PopulationGuiTable.EndHide();
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        if (this.SelectedGuiPolitics == null)
        {
            this.MainContent.Visible = false;
            this.NoPoliticsSelectedLabel.Visible = true;
        }
        else
        {
            this.MainContent.Visible = true;
            this.NoPoliticsSelectedLabel.Visible = false;
            this.RefreshPoliticsInfoByPopulation();
            this.PopulationGuiTable.AgeTransform.Visible = true;
            this.PopulationGuiTable.Refresh(this.politicsInfoByPopulationObjectList, null, null);
        }

        this.FitHighlightToContent();
    }
    #endregion

    #region Instance Methods

    private void RefreshPoliticsInfoByPopulation()
    {
        this.politicsInfoByPopulationObjectList.Clear();

        for (int i = 0; i < this.AvailableGuiPolitics.Count; i++)
        {
            // Every politics in AvailableGuiPolitics must be a key of SupportByPolitics, or the
            // indexer throws here.
            GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = new GuiPoliticsInfoByPopulation(this.AvailableGuiPolitics[i], this.SelectedGuiPolitics, this.filteredPopulations, this.SupportByPolitics[this.AvailableGuiPolitics[i]]);

            if (this.ShowAllEventsToggle.State)
                this.politicsInfoByPopulationObjectList.Add(guiPoliticsInfoByPopulation);
            else
            {
                // With the toggle off, a row is kept only when its scores summed over all of the
                // table's columns are positive.
                float totalScore = 0;
                foreach (TableGuiElement.ColumnInfo column in this.PopulationGuiTable.TableGuiElement.Columns)
                {
                    totalScore += guiPoliticsInfoByPopulation.GetScoreForPopulation(column.Name);
                }
                if (totalScore > 0)
                {
                    this.politicsInfoByPopulationObjectList.Add(guiPoliticsInfoByPopulation);
                }
            }
        }
    }

    private void BuildPopulationGuiTable()
    {
        // Don't display anything if there's nothing to display.
        if (this.filteredPopulations.Count == 0)
        {
            return;
        }

        var nbStaticColumns = TableGuiElementStaticColumnsCount;
        var baseWidth = 0f;
        // Adds up the widths of the fixed columns so the generated columns can share the remaining
        // width.
        for (var i = 0; i < nbStaticColumns; i++)
        {
            baseWidth += TableGuiElement.Columns[i].Width;
        }

        var newColumns = new TableGuiElement.ColumnInfo[nbStaticColumns + filteredPopulations.Count];
        for (var i = 0; i < newColumns.Length; i++)
        {
            if (i < nbStaticColumns)
            {
                newColumns[i] = TableGuiElement.Columns[i];
            }
            else
            {
                var newColumn = new TableGuiElement.ColumnInfo();
                var popcolumn = TableGuiElement.Columns[nbStaticColumns];
                newColumn.Name = filteredPopulations[i - nbStaticColumns].Affinity;
                // Remaining line width, converted back from upscaled pixels, split evenly and
                // rounded. For example, 900 px at upscale 1.5 gives 600. Subtracting 120 for the
                // fixed column leaves 480, which 4 populations split into 120 each.
                newColumn.Width = Mathf.RoundToInt((PopulationGuiTable.LinesTable.Width / AgeUtils.CurrentUpscaleFactor() - baseWidth) / filteredPopulations.Count);
                newColumn.Prefab = popcolumn.Prefab;
                newColumns[i] = newColumn;
            }
        }

        // The fixed columns are reused and the population columns are replaced on each Bind, so
        // the table must already define at least one column after the fixed ones.
        this.TableGuiElement.Columns = newColumns;
        this.PopulationGuiTable.Bind(this.gameObject, this.TableGuiElement, false, false, false, true);
        this.FitHighlightToContent();
    }

    private void FitHighlightToContent()
    {
        // Both highlights start below the header row so they cover only the data lines.
        float marginTopPixels;

        float headerHeight = PopulationGuiTable.HeadersTable.Height;
        EventHighlight.AgeTransform.PixelMarginTop = headerHeight;
        marginTopPixels = headerHeight;

        EventHighlight.AgeTransform.PixelMarginTop = marginTopPixels;
        ImpactHighlight.AgeTransform.PixelMarginTop = marginTopPixels;

        // The event highlight covers the first column, scaled to pixels, and the impact highlight
        // takes the rest of the table's width.
        EventHighlight.AgeTransform.Width = this.TableGuiElement.Columns[0].Width * AgeUtils.CurrentUpscaleFactor();
        ImpactHighlight.AgeTransform.Width = this.PopulationGuiTable.AgeTransform.Width - EventHighlight.AgeTransform.Width;

        // Uses the smaller of the table's height and its lines' height, so the highlights don't
        // extend past the visible table.
        float populationTableHeight = Mathf.Min(this.PopulationGuiTable.AgeTransform.Height, this.PopulationGuiTable.LinesTable.Height);
        EventHighlight.AgeTransform.Height = populationTableHeight;
        ImpactHighlight.AgeTransform.Height = populationTableHeight;

    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Only marks the panel dirty. RefreshPoliticsInfoByPopulation reads the toggle's state again
    /// the next time it runs.
    /// </summary>
    void OnShowAllEventsCb(GameObject obj = null)
    {
        Dirty = true;
    }
    #endregion
}
