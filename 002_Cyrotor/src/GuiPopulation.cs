/*
 * Wraps a live empire population for the interface. Titles, descriptions, symbols, images and the
 * affinity name come from a GuiPopulationDefinition looked up by the population definition's name.
 * Counts, tags, score properties and boost state come from the live Population and from the
 * populations management service. EnumerateGuiPopulations builds an empire's list: one wrapper per
 * non-empty population, optionally followed by definition-only entries with count 0 for
 * assimilated affinities that have no live population, sorted when a comparer is given.
 * GetDescriptors starts from the definition's base or boosted descriptors and adds more depending
 * on the player empire's assimilations.
 */
#define ENABLE_DIAGNOSTICS

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;

    public class GuiPopulation : GuiWrapper, IGuiPopulation, IDescriptorEffectProviderExtended, IPopulationCountProvider, IPoliticalOpinionProvider, IPopulationScoreProvider, IAssimilationEffectsProvider, IPopulationCollectionBonusProvider, IBoostStatusProvider, IGuiPopulationRelated, IBoostablePopulationProvider, IDescriptorEffectProvider
	    {
		    /// <summary>
		    /// EnumerateGuiPopulations passes the same PopulationEmpire as both population and
		    /// populationEmpire. GuiDefinition is resolved here because most display members
		    /// forward to it.
		    /// </summary>
		    public GuiPopulation(Population population, PopulationEmpire populationEmpire, Empire empire) : base(population.PopulationDefinition.Name)
		    {
			    this.GuiDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(population.PopulationDefinition.Name);
			    this.Population = population;
                this.PopulationEmpire = populationEmpire;
                this.Empire = empire;
		    }

		    /// <summary>
		    /// Returns an empty list, not null, when the empire or its DepartmentOfTheInterior is
		    /// missing, so callers can iterate the result directly.
		    /// </summary>
		    public static List<IGuiPopulation> EnumerateGuiPopulations(Empire empire, bool includeAssimilated, IGuiPopulationComparer comparer = null)
		    {
			    var guiPopulations = new List<IGuiPopulation>();
			    if (empire == null)
			    {
				    return guiPopulations;
			    }

			    var department = empire.GetAgency<DepartmentOfTheInterior>();
			    if (department == null)
			    {
				    return guiPopulations;
			    }

                foreach (var population in department.PopulationsByAffinity)
                {
                    var populationEmpire = population.Value as PopulationEmpire;
                    // The cast result is asserted non-null before its Count is read.
                    Gui.AssertNotNull(populationEmpire);
                    // Populations with a count of zero or less are skipped, so an affinity with no
                    // members gets no live entry here.
                    if (populationEmpire.Count <= 0)
                    {
                        continue;
                    };

		            guiPopulations.Add(new GuiPopulation(populationEmpire, populationEmpire, empire));
                }

			    if (includeAssimilated)
			    {
			        // Assimilated affinities are resolved through the PopulationDefinition
			        // database. If the database is unavailable the whole assimilated pass is
			        // skipped, and names missing from it are ignored.
			        var databasePopulationDefinitions = Databases.GetDatabase<PopulationDefinition>(false);
                    if (databasePopulationDefinitions != null)
                    {
                        foreach (var affinityName in department.AssimilatedPopulationAffinities)
                        {
                            PopulationDefinition populationDefinition = null;
                            if (databasePopulationDefinitions.TryGetValue(affinityName, out populationDefinition) == false) continue;

                            // An assimilated affinity already present as a live population is not
                            // added twice. The match is on AffinityName, which for GuiPopulation
                            // comes from its GuiDefinition.
                            var inList = guiPopulations.Find(obj => obj.AffinityName == affinityName) != null;
                            if (inList) continue;

                            // Count 0 marks an assimilated affinity with no members in this
                            // empire. GuiPopulationDefinition returns that stored count from both
                            // GetCount and GetVisiblePopulationCount.
                            var guiPopulation = new GuiPopulationDefinition(populationDefinition, 0);
                            guiPopulations.Add(guiPopulation);
                        }
                    }
			    }

			    // Without a comparer the order is live populations in PopulationsByAffinity order,
			    // then assimilated ones in AssimilatedPopulationAffinities order.
			    if (comparer != null)
			    {
				    guiPopulations.Sort(comparer);
			    }

			    return guiPopulations;
		    }

		    public GuiPopulationDefinition GuiDefinition { get; private set; }
            public override string Title
            {
                get
                {
                    return this.GuiDefinition.Title;
                }
            }

            public override string Description
            {
                get
                {
                    return this.GuiDefinition.Description;
                }
            }

            public override string SymbolString
            {
                get
                {
                    return this.GuiDefinition.SymbolString;
                }
            }

            public override string TooltipClass
            {
                get
                {
                    return "Population";
                }
            }

            public Population Population { get; private set; }
		    public PopulationEmpire PopulationEmpire { get; private set; }
		    public Empire Empire { get; private set; }

            public StaticString AffinityName
            {
                get
                {
                    return this.GuiDefinition.AffinityName;
                }
            }

            public PopulationCollectionBonusTrait.Item[] CollectionBonuses
            {
                get
                {
                    return this.GuiDefinition.CollectionBonuses;
                }
            }

            public Tags IgnoreContextTags
            {
                get
                {
                    return this.GuiDefinition.IgnoreContextTags;
                }
            }

            /// <summary>
            /// This null class is what GetDescriptors passes to PopulationDefinition.GetDescriptors
            /// for the assimilated affinities.
            /// </summary>
            public StaticString DefaultClass
            {
                get
                {
                    return null;
                }
            }

            public string PopulationCountContext
            {
                get
                {
                    return "Empire";
                }
            }

            public PopulationDefinition.PopulationPoliticsDefinition[] PopulationPoliticsDefinitions
            {
                get
                {
                    return this.GuiDefinition.PopulationPoliticsDefinitions;
                }
            }

            public bool IsParasiting
            {
                get
                {
                    // The parasiting state is read from tags on the population's simulation
                    // object, not from the definition.
                    return this.Population.SimulationObject.Tags.Contains(global::Population.ParasitingPopulationTag);
                }
            }

            public bool CanBeBoosted
            {
                get
                {
                    return this.Population.CanBeBoosted;
                }
            }

            public bool IsBoosted
            {
                get
                {
                    // Without an empire nothing counts as boosted. Otherwise a population is
                    // boosted exactly when the service returns a boost for this empire and
                    // affinity, and the service is queried on every read.
                    if (this.Empire == null)
                    {
                        return false;
                    }

                    var populationsManagementService = Services.GetService<IPopulationsManagementService>();
                    Gui.AssertNotNull(populationsManagementService);

                    return populationsManagementService.GetPopulationBoost(this.Empire, this.AffinityName)!=null;
                }
            }

            public int RemainingTurns
            {
                get
                {
                    // -1 means no active boost. Otherwise the boost is fetched a second time and
                    // its RemainingTurns is returned.
                    if (!this.IsBoosted)
                    {
                        return -1;
                    }

                    var populationsManagementService = Services.GetService<IPopulationsManagementService>();
                    Gui.AssertNotNull(populationsManagementService);
                    var boost = populationsManagementService.GetPopulationBoost(this.Empire, this.AffinityName);
                    Gui.AssertNotNull(boost);

                    return boost.RemainingTurns;
                }
            }

            public float NetPopulationScore
            {
                get
                {
                    return this.Population.GetPropertyValue(SimulationProperties.Population.NetPopulationScore);
                }
            }

            public float PopulationScoreStock
            {
                get
                {
                    return this.Population.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
                }
            }

            public PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions {
                get {
                    return this.GuiDefinition.PopulationPoliticalTraitDefinitions;
                }
            }

            /// <summary>
            /// Unlike CollectionBonuses, which reads through GuiDefinition, these items come
            /// straight from the live population's own definition.
            /// </summary>
            public PopulationCollectionBonusTrait.Item[] ThresholdItems {
                get {
                    return this.Population.PopulationDefinition.CollectionBonuses;
                }
            }

            public SimulationObject EmpirePopulationSimulationObject {
                get {
                    // Null when the wrapper was built without a PopulationEmpire.
                    if ( PopulationEmpire != null ) {
                        return PopulationEmpire.SimulationObject;
                    }
                    return null;
                }
            }

            public override Texture2D GetImage(StaticString size)
            {
                return this.GuiDefinition.GetImage(size);
            }

		    public string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true)
		    {
			    return GuiDefinition.GetFullTitle(iconPrefix, trailingSpace);
		    }

            public int GetCount()
            {
                return this.Population.Count;
            }

		    public bool IsAssimilatedBy(Empire empire)
		    {
			    return this.GuiDefinition.IsAssimilatedBy(empire);
		    }

		    public IEnumerable<SimulationDescriptor> GetDescriptors()
		    {
			    List<SimulationDescriptor> descriptors;
			    // IsBoosted selects between the definition's boosted and base descriptor sets.
			    if (this.IsBoosted)
			    {
				    // The definition's result is cast to a List so that the extra descriptors
				    // below can be appended to it.
				    descriptors = this.GuiDefinition.GetBoostedDescriptors() as List<SimulationDescriptor>;
			    }
			    else
			    {
				    descriptors = this.GuiDefinition.GetDescriptors() as List<SimulationDescriptor>;
			    }

				// Assimilation data is taken from the player empire, not from this wrapper's
				// Empire, so the extra descriptors do not depend on which empire the wrapper was
				// built for.
				var department = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(department);

			    // Only the player's major population affinity receives the descriptors of every
			    // assimilated affinity, built as assimilated with the current boost state. For
			    // example, with two assimilated affinities found in the database, both sets are
			    // appended after the major population's own descriptors.
			    if (Gui.PlayerEmpire.Faction.MajorPopulationAffinity.Affinity == this.AffinityName)
			    {
                    var databasePopulationDefinitions = Databases.GetDatabase<PopulationDefinition>(false);
				    for (int i = 0; i < department.AssimilatedPopulationAffinities.Count; i++)
				    {
					    var assimilatedPopulationAffinityName = department.AssimilatedPopulationAffinities[i];
                        PopulationDefinition assimilatedPopulationDefinition = null;
                        if (databasePopulationDefinitions.TryGetValue(assimilatedPopulationAffinityName, out assimilatedPopulationDefinition))
					    {
						    descriptors.AddRange(assimilatedPopulationDefinition.GetDescriptors(this.DefaultClass, true, this.IsBoosted));
					    }
				    }
			    }

			    // A population whose own affinity is assimilated by the player gets the shared
			    // assimilated descriptor appended.
			    if (department.AssimilatedPopulationAffinities.Contains(this.AffinityName))
			    {
				    descriptors.Add(global::Population.AssimilatedSimulationDescriptor);
			    }

			    return descriptors;
            }

            /// <summary>
            /// Counts the population of the same affinity inside the given empire's
            /// DepartmentOfTheInterior and returns 0 when that empire has none. The empire itself
            /// must not be null.
            /// </summary>
            public int GetVisiblePopulationCount(Empire empire)
            {
                var department = empire.GetAgency<DepartmentOfTheInterior>();
                Gui.AssertNotNull(department);
                var visiblePopulation = department.GetPopulationByAffinity(this.Population.Affinity);

                return visiblePopulation != null ? visiblePopulation.Count : 0;
            }

		    public IEnumerable<SimulationDescriptor> GetAssimilationDescriptors()
		    {
			    return this.GuiDefinition.GetAssimilationDescriptors();
		    }
	    }
