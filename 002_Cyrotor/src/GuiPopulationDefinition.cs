/*
 * Presents a PopulationDefinition for the interface without a live population. GuiPopulation uses
 * it as its display source, and it also serves as a standalone list entry with a fixed count.
 * Text, symbols and images come from the definition's own gui element when present, and otherwise
 * fall back to the affinity gui element named by the definition's AffinityMapping. A definition
 * with a UniquePopulationId of zero or more also gets an icons override element, named by
 * IconsOverridePrefix plus that id, which wins for symbols and some image sizes. The descriptor
 * methods differ only in the assimilation and boost flags they pass to
 * PopulationDefinition.GetDescriptors.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Simulation;

using UnityEngine;

	public class GuiPopulationDefinition : GuiWrapper, IGuiPopulation, IDescriptorEffectProviderExtended, IAssimilationEffectsProvider, IPoliticalOpinionProvider, IPopulationCountProvider, IGuiPopulationRelated, IBoostablePopulationProvider, IDescriptorEffectProvider
	{
        /// <summary>
        /// Joined with a definition's UniquePopulationId to name its icons override element; for
        /// example, id 3 gives PopulationIconsOverride3.
        /// </summary>
        public static string IconsOverridePrefix = "PopulationIconsOverride";
        public GuiPopulationDefinition(PopulationDefinition definition, int count = -1) : base(definition.Name)
		{
			this.Definition = definition;
				// Resolves the definition's Wills references into the array exposed by Wills.
				Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<PopulationAspirationDefinition>(definition.Wills, ref this.wills);
				// Null when there is no base gui element or it is not an ExtendedGuiElement, which
				// sends SymbolString and GetImage to the affinity element.
				this.extGuiElement = this.guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
				this.affinityGuiElement = Gui.GetGuiElement<AffinityGuiElement>(definition.AffinityMapping.Name);
                // Ids below zero mean no icons override. For other ids a missing element is
                // reported by assertion, and iconsOverride is then null.
                if (Definition.UniquePopulationId > -1)
                {
                    this.iconsOverride = Gui.GetExtendedGuiElement(IconsOverridePrefix + Definition.UniquePopulationId);
                    Gui.Assert(this.iconsOverride != null, "No IconsOverride for Id {0}", Definition.UniquePopulationId);
                }
                // -1 is the default; EnumerateGuiPopulations passes 0 for assimilated affinities.
                this.count = count;
			}

            public override string Title
            {
                get {
                    // A non-empty LocalizedName from the definition wins and is returned as it is.
                    // Otherwise the gui element's title is localized, falling back to the affinity
                    // element's title.
                    if ( !string.IsNullOrEmpty(Definition.LocalizedName))
                    {
                        return Definition.LocalizedName;
                    }

                    if (this.guiElement != null)
		            {
			            return Gui.Localize(this.guiElement.Title);
		            }
		            return Gui.Localize(this.affinityGuiElement.Title);
                }
            }

            public override string Description
            {
                get
                {
                    if (this.guiElement != null)
                    {
                        return Gui.Localize(this.guiElement.Description);
                    }
                    return Gui.Localize(this.affinityGuiElement.Description);
                }
            }

            public override string SymbolString
            {
                get
                {
                    // The icons override takes precedence over both gui elements.
                    if (this.iconsOverride != null)
		            {
			            return Gui.GetSymbolString(this.iconsOverride, false);
		            }
		            return (this.extGuiElement != null) ? this.extGuiElement.SymbolString : this.affinityGuiElement.SymbolString;
                }
            }
            public override string TooltipClass
            {
                get
                {
                    return "Population";
                }
            }

            public StaticString DefaultClass
            {
                get
                {
                    return null;
                }
            }

            public Tags IgnoreContextTags
            {
                get
                {
                    // A shared static instance, so every definition returns the same two class
                    // tags.
                    return ReadOnlyContextTags;
                }
            }

            public PopulationDefinition Definition { get; private set; }

            public StaticString AffinityName
            {
                get
                {
                    return this.Definition.Name;
                }
            }

            public PopulationDefinition.PopulationPoliticsDefinition[] PopulationPoliticsDefinitions
            {
                get
                {
                    return this.Definition.DefaultPolitics;
                }
            }

            public PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions {
                get {
                    return this.Definition.PopulationPoliticalTraitDefinitions;
                }
            }

            public PopulationAspirationDefinition[] Wills 
            {
                get {
                    return wills;
                }
            }

            public virtual PopulationCollectionBonusTrait.Item[] CollectionBonuses
            {
                get
                {
                    return this.Definition.CollectionBonuses;
                }
            }

            public string PopulationCountContext
            {
                get
                {
                    return "Empire";
                }
            }

            public SimulationObject EmpirePopulationSimulationObject
            {
                get
                {
                    // There is no live population behind a bare definition, so there is no
                    // simulation object.
                    return null;
                }
            }

		    public override Texture2D GetImage(StaticString size)
		    {
			    // The override serves only the small, medium and medium inverted sizes; any other
			    // size goes through the normal lookup below.
			    if (this.iconsOverride != null && (size == Gui.ImageSize.Small || size == Gui.ImageSize.Medium || size == Gui.ImageSize.MediumInverted))
			    {
				    return Gui.GetTexture(this.iconsOverride, size, null);
			    }

			    // Texture2D.whiteTexture acts as the not-found marker: if the extended element is
			    // missing or returns it, the affinity element's texture is used instead.
			    var texture = Texture2D.whiteTexture;
			    if (this.extGuiElement != null)
			    {
				    texture = Gui.GetTexture(this.extGuiElement, size, null);
			    }

			    if (texture == Texture2D.whiteTexture)
			    {
				    texture = Gui.GetTexture(this.affinityGuiElement, size, null);
			    }

			    return texture;
		    }

		    /// <summary>
		    /// For example, with iconPrefix and trailingSpace both true the result is the centered
		    /// symbol, a space, then the title. With iconPrefix false, trailingSpace has no effect
		    /// and only the title is returned.
		    /// </summary>
		    public string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true)
		    {
			    string itemTitle = string.Empty;
			    if (iconPrefix)
			    {
				    itemTitle = Gui.GetCenteredSymbolString(this.SymbolString);
				    if (trailingSpace)
				    {
					    itemTitle += " ";
				    }
			    }

			    itemTitle += Gui.Localize(this.Title);
			    return itemTitle;
		    }

		    public int GetCount()
		    {
			    return this.count;
		    }

		    public bool IsAssimilatedBy(Empire empire)
		    {
			    // Decided by the given empire's DepartmentOfTheInterior; an empire without one
			    // yields false.
			    var department = empire.GetAgency<DepartmentOfTheInterior>();
			    if (department != null)
			    {
				    return department.HasAssimilatedPopulation(this.AffinityName);
			    }

			    return false;
		    }

		    /// <summary>
		    /// The second flag is set only by GetAssimilationDescriptors and the third only by
		    /// GetBoostedDescriptors. GuiPopulation.GetDescriptors switches to the boosted set when
		    /// the population is boosted.
		    /// </summary>
		    public IEnumerable<SimulationDescriptor> GetDescriptors()
		    {
                return this.Definition.GetDescriptors(null, false, false);
		    }			

		    public IEnumerable<SimulationDescriptor> GetAssimilationDescriptors()
		    {
                return this.Definition.GetDescriptors(null, true, false);
		    }

		    public IEnumerable<SimulationDescriptor> GetBoostedDescriptors()
        {
            return Definition.GetDescriptors(null, false, true);
		    }

        public int GetVisiblePopulationCount(Empire empire)
        {
          // Returns the stored count whatever empire is given.
          return this.count;
        }

        private static readonly Tags ReadOnlyContextTags = new Tags("ClassPopulation", "ClassPopulationEmpire");
        private PopulationAspirationDefinition[] wills;
        private Cyrotor.Unity.Gui.ExtendedGuiElement extGuiElement;
        private AffinityGuiElement affinityGuiElement;
        private Cyrotor.Unity.Gui.ExtendedGuiElement iconsOverride;

        private int count = -1;
    }
