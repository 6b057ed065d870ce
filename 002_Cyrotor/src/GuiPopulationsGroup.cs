/*
 * Groups population entries under the AffinityGroup gui element and flattens them into one array
 * of GuiPopulation. Nested groups contribute their already flattened members, so the array holds
 * no groups. The group's count is the sum of its members' counts.
 */
using System.Collections.Generic;

using Cyrotor.Unity.Gui;

    public class GuiPopulationsGroup : GuiWrapper, IGuiPopulationRelated
    {
        /// <summary>
        /// Two passes: the first sizes the array and the second fills it in the same order. For
        /// example, a list with a group of two populations followed by one GuiPopulation gives an
        /// array of three, with the group's two first.
        /// </summary>
        public GuiPopulationsGroup(List<IGuiPopulationRelated> populations) : base("AffinityGroup")
        {
            var guiPopulationsCount = 0;
            for (int i = 0; i < populations.Count; i++)
            {
                var populationsGroup = populations[i] as GuiPopulationsGroup;
                if (populationsGroup != null)
                {
                    guiPopulationsCount += populationsGroup.GuiPopulations.Length;
                }
                else if (populations[i] is GuiPopulation)
                {
                    guiPopulationsCount++;
                }
            }
            
            
            this.GuiPopulations = new GuiPopulation[guiPopulationsCount];
            var guiPopulationIndex = 0;
            for (int i = 0; i < populations.Count; i++)
            {
                var populationsGroup = populations[i] as GuiPopulationsGroup;
                if (populationsGroup != null)
                {
                    for (int j = 0; j < populationsGroup.GuiPopulations.Length; j++)
                    {
                        this.GuiPopulations[guiPopulationIndex++] = populationsGroup.GuiPopulations[j];
                    }
                }
                else
                {
                  // An entry that is neither a group nor a GuiPopulation was not counted in the
                  // first pass. It is reported by the assertion and skipped without advancing the
                  // index.
                  var tmpGuiPopulation = populations[i] as GuiPopulation;
                  if (tmpGuiPopulation != null)
                  {
                      this.GuiPopulations[guiPopulationIndex++] = tmpGuiPopulation;
                  }
                  else
                  {
                      Gui.AssertNotNull(tmpGuiPopulation);
                  }
                }
			}
        }

        public GuiPopulation[] GuiPopulations { get; private set; }

        public PopulationCollectionBonusTrait.Item[] CollectionBonuses
        {
          // Groups expose no collection bonuses.
          get { return null; }
        }

        public int Count
        {
            get
            {
                // Same sum as GetCount; an empty group gives 0.
                var count = 0;
                for (int i = 0; i < this.GuiPopulations.Length; i++)
                {
                    count += this.GuiPopulations[i].GetCount();
                }
                return count;
            }
        }

        /// <summary>
        /// Both flags are ignored; the group shows only its title.
        /// </summary>
        public string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true)
        {
            return this.Title;
        }

        public int GetCount()
        {
            var count = 0;
            for (int i = 0; i < this.GuiPopulations.Length; i++)
            {
                count += this.GuiPopulations[i].GetCount();
            }
            return count;
        }
    }
