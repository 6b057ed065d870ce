#pragma warning disable 108
namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Cyrotor.Unity.Gui;
    using UnityEngine;
    using Cyrotor;

    /// <summary>
    /// Lists a colonized star system's populations as bars of per-affinity counts. Bind stores the
    /// system and a tooltip anchor. Refresh reads the populations by affinity, taken from the
    /// mothership when the system is an ExploitedStarSystem. SetPopulationDetails keeps the nonzero
    /// entries, sums them, sorts them by descending count and fills one reserved child per entry
    /// through RefreshPopulationAffinityCount. Entries past MaxDisplayedPopulations are hidden and
    /// their counts go to an "other" label. The populations list and the highest and unaccounted
    /// counts are fields shared by these two methods, so each fill resets them first.
    /// </summary>
    public class StarSystemPopulationDetails : GuiBehaviour
    {
        /// <summary>
        /// Sorted positions at or past this value are hidden and folded into the other total; with
        /// the default 5 and seven populations, positions 5 and 6 go there.
        /// </summary>
        public int MaxDisplayedPopulations = 5;

        public AgePrimitiveLabel TotalPopulationValue;

        public AgeTransform PopulationCountsContainer;

        public Transform PopulationCountPrefab;

        public AgeTransform OtherPopulationContainer;

        public AgePrimitiveLabel OtherPopulationValue;

        /// <summary>
        /// Cleared and refilled on every Refresh, in descending count order once sorted;
        /// Populations exposes it read-only.
        /// </summary>
        private List<PopulationStarSystem> populations = new List<PopulationStarSystem>();

        /// <summary>
        /// Largest count among the kept populations; each bar's height is scaled against it.
        /// </summary>
        private int highestPopulationCount;

        /// <summary>
        /// Sum of the counts of hidden entries, added to by the per-child callback while the
        /// children are refreshed.
        /// </summary>
        private int unaccountedPopulation;

        public ReadOnlyCollection<PopulationStarSystem> Populations
        {
            get
            {
                return populations.AsReadOnly();
            }
        }

        private ColonizedStarSystem ColonizedStarSystem { get; set; }

        private AgeTransform TooltipAnchor { get; set; }

        public void Bind(ColonizedStarSystem colonizedStarSystem, AgeTransform tooltipAnchor)
        {
            this.ColonizedStarSystem = colonizedStarSystem;
            this.TooltipAnchor = tooltipAnchor;
        }

        public void Unbind()
        {
            // Releases tooltip data on every PopulationCount child, including ones hidden because
            // they fell past the display limit.
            foreach (PopulationCount populationCount in PopulationCountsContainer.GetChildren<PopulationCount>(true))
            {
                populationCount.Tooltip.ReleaseData();
            }
            this.TooltipAnchor = null;
        }

        public void Refresh()
        {
            // With no bound system there is nothing to read, so the whole panel is hidden.
            if (this.ColonizedStarSystem == null)
            {
                AgeTransform.Visible = false;
                return;
            }

            AgeTransform.Visible = true;
            populations.Clear();

            // An exploited system reads its populations from its mothership instead of from
            // itself.
            ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
            if (exploitedStarSystem != null)
            {
                SetPopulationDetails(exploitedStarSystem.Mothership.PopulationsByAffinity, PopulationCountsContainer, TotalPopulationValue);
            }
            else
            {
                SetPopulationDetails(this.ColonizedStarSystem.PopulationsByAffinity, PopulationCountsContainer, TotalPopulationValue);
            }
        }

        private void SetPopulationDetails(Dictionary<StaticString, Population> populationsByAffinity, AgeTransform populationCountsContainer, AgePrimitiveLabel totalCountLabel)
        {
            int totalPopulation = 0;
            highestPopulationCount = 0;
            // The foreach casts each Population value to PopulationStarSystem.
            foreach (PopulationStarSystem population in populationsByAffinity.Values)
            {
                // Zero counts are dropped, so they neither get a bar nor affect the total or the
                // highest count.
                if (population.Count > 0)
                {
                    populations.Add(population);
                    totalPopulation += population.Count;
                    if (population.Count > highestPopulationCount)
                    {
                        highestPopulationCount = population.Count;
                    }
                }
            }

            totalCountLabel.Text = totalPopulation.ToString();
            // Hidden by default so an empty system never shows a stale other value; it is turned
            // back on only below when some entry was folded away.
            OtherPopulationContainer.Visible = false;
            if (totalPopulation > 0)
            {
                populationCountsContainer.Visible = true;

                // Descending order puts the largest populations in the first displayed slots;
                // counts 3, 9, 5 become 9, 5, 3.
                populations.Sort((left, right) => { return -1 * left.Count.CompareTo(right.Count); });
                // Reset before refreshing the children because RefreshPopulationAffinityCount adds
                // to it for each hidden entry.
                this.unaccountedPopulation = 0;
                populationCountsContainer.ReserveChildren(populations.Count, PopulationCountPrefab, "PopulationAffinityPercentage");
                populationCountsContainer.RefreshChildrenIList(populations, RefreshPopulationAffinityCount);

                populationCountsContainer.ArrangeChildren();
                OtherPopulationContainer.Visible = this.unaccountedPopulation > 0;
                if (OtherPopulationContainer.Visible)
                {
                    OtherPopulationValue.Text = this.unaccountedPopulation.ToString();
                }
            }
            else
            {
                populationCountsContainer.Visible = false;
            }
        }

        private void RefreshPopulationAffinityCount(AgeTransform tableItem, PopulationStarSystem populationStarSystem, int index)
        {
            PopulationCount populationCount = tableItem.GetComponent<PopulationCount>();
            if (populationCount != null)
            {
                if (index < MaxDisplayedPopulations)
                {
                    // Bar height relative to the largest population: with a highest count of 8 and
                    // a count of 2 the ratio is 0.25, so PercentTop is 75 and the background
                    // starts three quarters of the way down. A zero highest count falls back to a
                    // full ratio.
                    float ratio = this.highestPopulationCount == 0 ? 1.0f : (float)populationStarSystem.Count / this.highestPopulationCount;

                    populationCount.Background.AgeTransform.PercentTop = 100f * (1f - ratio);
                    populationCount.Count.Text = populationStarSystem.Count.ToString();

                    // The empire-wide population of the same affinity, from the empire's interior
                    // department, is combined with the system population into the GuiPopulation
                    // that supplies the icon and tooltip target.
                    DepartmentOfTheInterior departmentOfTheInterior = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                    Gui.AssertNotNull(departmentOfTheInterior);
                    PopulationEmpire populationEmpire = departmentOfTheInterior.GetPopulationByAffinity(populationStarSystem.Affinity) as PopulationEmpire;
                    Gui.AssertNotNull(populationEmpire);
                    GuiPopulation guiPopulation = new GuiPopulation(populationStarSystem, populationEmpire, this.ColonizedStarSystem.Empire);
                    populationCount.Symbol.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
                
                    // Populations tagged as parasiting get the parasited icon style; all others
                    // get the passive one.
                    if (populationStarSystem.SimulationObject.Tags.Contains(Population.ParasitingPopulationTag))
                    {
                        populationCount.Symbol.AgeTransform.AgeFirstModifierSet.Template = Gui.GetStyleTemplate("IconParasited");
                    }
                    else
                    {
                        populationCount.Symbol.AgeTransform.AgeFirstModifierSet.Template = Gui.GetStyleTemplate("IconPassive");
                    }

                    populationCount.Tooltip.Target = guiPopulation;
                    populationCount.Tooltip.Context = guiPopulation.EmpirePopulationSimulationObject;
                    populationCount.Tooltip.Anchor = this.TooltipAnchor;
                    // Without an anchor the tooltip follows the mouse; with one it uses the Far
                    // anchor mode.
                    populationCount.Tooltip.AnchorMode = this.TooltipAnchor == null ? AgeTooltipAnchorMode.Mouse : AgeTooltipAnchorMode.Far;
                }
                else
                {
                    // Entries past the limit still occupy a reserved child but are hidden, and
                    // their count moves into the other total.
                    tableItem.Visible = false;
                    this.unaccountedPopulation += populationStarSystem.Count;
                }
            }
        }
    }
}
