/*
 * Wraps a curiosity for display under the gui element named by its definition's displayed type,
 * which also forms its category, e.g. displayed type X gives "CategoryX". Only guardian
 * curiosities provide a population definition, that of the guardian affinity. ConstructionCost is
 * an empty string until a caller sets it.
 */
using Cyrotor;

public class GuiCuriosity : GuiWrapper, ICuriosityProvider, IPopulationDefinitionProvider
{
	private string constructionCost;

	public GuiCuriosity(Curiosity curiosity) : base(curiosity.CuriosityDefinition.DisplayedType)
	{
		this.Curiosity = curiosity;
		this.constructionCost = string.Empty;
	}

	public Curiosity Curiosity { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return CuriosityDefinition.ReadOnlyCategory;
		}
	}

	public override string Category
	{
		get
		{
			return "Category" + this.Curiosity.CuriosityDefinition.DisplayedType;
		}
	}

	public string ConstructionCost
	{
		get
		{
			return this.constructionCost;
		}
		set
		{
			this.constructionCost = value;
		}
	}

	GuiPopulationDefinition IPopulationDefinitionProvider.GuiPopulationDefinition
	{
		get
		{
			if (this.Curiosity.CuriosityDefinition.DisplayedType == CuriosityDefinition.DisplayedTypeGuardian)
			{
				return Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(GuardiansManager.GuardianAffinityName);
			}
			return null;
		}
	}
}
