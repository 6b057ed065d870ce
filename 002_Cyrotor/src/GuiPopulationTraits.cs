/*
 * Wraps population traits for tooltips and lists. GuiPopulationTrait keeps the PopulationTrait and
 * builds its title, optionally with a cost suffix. Each subclass casts Trait back to the trait
 * type its constructor accepts and exposes what its tooltip needs: collection bonus threshold
 * items, modifier and assimilated-modifier descriptors, or a political modifier text read from the
 * gui element's tooltip.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

	public class GuiPopulationCollectionBonusTrait : GuiPopulationTrait, IPopulationCollectionBonusProvider
	{
		public GuiPopulationCollectionBonusTrait(PopulationCollectionBonusTrait trait) : base(trait)
		{
		}

		public override string TooltipClass
		{
			get
			{
				return "PopulationCollectionBonusTrait";
			}
		}

		public PopulationCollectionBonusTrait CollectionBonusTrait 
		{
			get
			{
				// The constructor accepts only a PopulationCollectionBonusTrait, so this cast
				// matches the stored trait.
				return (PopulationCollectionBonusTrait)this.Trait;
			}
		}
		
		public int ThresholdCount 
		{
			get 
			{
				// There is one threshold per collection bonus item.
				return this.CollectionBonusTrait.Items.Length;
			}
		}	
		
		public PopulationCollectionBonusTrait.Item[] ThresholdItems 
		{
			get 
			{
				return this.CollectionBonusTrait.Items;
			}
		}
	}

	public class GuiPopulationModifiersTrait : GuiPopulationTrait, IDescriptorEffectProvider, IAssimilationEffectsProvider
	{
		public GuiPopulationModifiersTrait(PopulationModifiersTrait trait) : base(trait)
		{
		}

		public override string TooltipClass
		{
			get
			{
				return "PopulationModifiersTrait";
			}
		}

		public PopulationModifiersTrait ModifierTrait 
		{
			get
			{
				return (PopulationModifiersTrait)this.Trait;
			}
		}

		public StaticString DefaultClass 
		{
			get 
			{
				return "ClassPopulationEmpire";
			}
		}
		
		/// <summary>
		/// An iterator, so descriptors are produced only as the caller enumerates, in modifier
		/// order. Modifiers flagged DisplayWhenBoostedOnly contribute nothing, so a trait whose
		/// modifiers all carry that flag yields an empty sequence.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors() 
		{
			for (int i = 0; i < this.ModifierTrait.Modifiers.Length; i++) 
			{
				var populationModifier = this.ModifierTrait.Modifiers[i];
				if (populationModifier.DisplayWhenBoostedOnly) 
				{
					continue;
				}
				for (int j = 0; j < populationModifier.Descriptors.Length; j++) 
				{
					yield return populationModifier.Descriptors[j];
				}		
			}
		}	
		
		public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetAssimilationDescriptors() 
		{
			// Null AssimilatedModifiers yields an empty sequence. Unlike GetDescriptors, there is
			// no boost-only filter here.
			if (this.ModifierTrait.AssimilatedModifiers != null) 
			{
				for (int i = 0; i < this.ModifierTrait.AssimilatedModifiers.Length; i++) 
				{
					var assimilatedModifier = this.ModifierTrait.AssimilatedModifiers[i];
					for (int j = 0; j < assimilatedModifier.Descriptors.Length; j++) 
					{
						yield return assimilatedModifier.Descriptors[j];
					}	
				}
			}
		}
	}

	public class GuiPopulationPoliticalTrait : GuiPopulationTrait, IPoliticalModifierProvider
	{
		public GuiPopulationPoliticalTrait(PopulationPoliticalTraitDefinition populationPoliticalTraitDefinition) : base(populationPoliticalTraitDefinition)
		{
			// Null when there is no gui element or it is not extended, in which case
			// PoliticalModifier returns an empty string.
			this.populationPoliticalTraitGuiElement = this.guiElement as Cyrotor.Unity.Gui.ExtendedGuiElement;
		}

		public PopulationPoliticalTraitDefinition PopulationPoliticalTraitDefinition 
		{
			get
			{
				return (PopulationPoliticalTraitDefinition)this.Trait;
			}
		}

		public override string TooltipClass
		{
			get
			{
				return "PopulationPoliticalTrait";
			}
		}
		
		public override string Category
		{
			get
			{
				return "CategoryPopulationPoliticalTrait";
			}
		}

		public string PoliticalModifier
		{
			get
			{
				// The tooltip's EffectOverride is used only when both the element and its tooltip
				// element exist.
				if (this.populationPoliticalTraitGuiElement != null && this.populationPoliticalTraitGuiElement.TooltipElement != null) 
				{
					return this.populationPoliticalTraitGuiElement.TooltipElement.EffectOverride;
				}
				return string.Empty;
			}
		}

		protected readonly static StaticString ReadOnlyDefaultClass = "ClassPopulationPoliticalTrait";
		private Cyrotor.Unity.Gui.ExtendedGuiElement populationPoliticalTraitGuiElement;
	}

	public class GuiPopulationTrait : GuiWrapper
	{
		public GuiPopulationTrait(PopulationTrait trait) : base(trait.Name)
		{
			this.Trait = trait;
		}

		public PopulationTrait Trait { get; private set; }

		public override string Title
		{
			get
			{
				// A missing gui element does not fail; the raw trait name is shown with a marker
				// suffix in a distinct color.
				if (this.guiElement == null)
				{
                    return Gui.ColorizeText((string)Name + " (missing GuiElement)", Gui.ColorFrom255Based(255, 160, 255, 255));
				}
				return base.Title;
			}
		}

		/// <summary>
		/// For example, with cost 3, withCost true and coloredCost false, the result is the title
		/// followed by " [3]"; with coloredCost true the cost is formatted by
		/// GuiFactionTrait.FormatCost instead. When a label is given, the title and suffix are
		/// passed to AgeUtils.TruncateStringWithSuffix with that label instead of being joined
		/// directly.
		/// </summary>
		public string GetFullTitle(bool withCost = false, bool coloredCost = true, AgePrimitiveLabel label = null)
		{
		    string itemTitle = Title;

			if (withCost)
			{
				if (label != null)
				{
					AgeUtils.TruncateStringWithSuffix(itemTitle, string.Format(" [{0}]", coloredCost ? GuiFactionTrait.FormatCost(this.Trait.Cost) : this.Trait.Cost.ToString()), label, out itemTitle);
				}
				else
				{
					itemTitle += string.Format(" [{0}]", coloredCost ? GuiFactionTrait.FormatCost(this.Trait.Cost) : this.Trait.Cost.ToString());
				}
			}

			return itemTitle;
		}
	    
    }
