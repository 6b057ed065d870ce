/*
 * Wraps a quest shown as a deed and ties it to a technology stage, either given at construction or
 * found lazily from the quest definition's tags. A deed counts as available when its own empire
 * has researched that stage, and as visible when any major empire has. It can also turn the wonder
 * named by the quest's "$WonderName" variable into a constructible element wrapper.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiDeed : GuiQuest, IWonderProvider
{
	private GuiTechnologyStage technologyStage;

	public GuiDeed(Quest quest, GuiTechnologyStage stage) : this(quest)
	{
		this.technologyStage = stage;
	}

	public GuiDeed(Quest quest) : base(quest)
	{
	}

	public override string Category
	{
		get
		{
			return "CategoryDeed";
		}
	}

	public override string SubCategory
	{
		get
		{
			return "CategoryDeed" + this.Quest.SubCategory;
		}
	}

	public override string TooltipClass
	{
		get
		{
			// Any state other than in progress shows the outcome tooltip.
			if (this.Quest.State != QuestState.InProgress)
			{
				return "DeedOutcome";
			}
			return "DeedDescription";
		}
	}

	public override bool IsObjectiveAvailable
	{
		get
		{
			return this.IsDeedAvailable();
		}
	}

	public GuiTechnologyStage RelatedTechnologyStage
	{
		get
		{
			// The result is cached once found; when no tag names a stage it stays null and is
			// searched again on the next read.
			if (this.technologyStage == null)
			{
				this.technologyStage = this.FindRelatedTechnologyStage();
			}
			return this.technologyStage;
		}
	}

	GuiConstructibleElement IWonderProvider.Wonder
	{
		get
		{
			string value = string.Empty;
			// Returns null when the variable is unset, when no element has that name, or when the
			// wrapper is not a GuiConstructibleElement.
			if (this.Quest.StringVariables.TryGetValue("$WonderName", out value))
			{
				ConstructibleElement constructibleElement = null;
				Cyrotor.Unity.Framework.IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
				if (database.TryGetValue(value, out constructibleElement))
				{
					return Gui.GuiWrapperProviderService.GetGuiUnlock(constructibleElement) as GuiConstructibleElement;
				}
			}
			return null;
		}
	}

	public override UnityEngine.Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.QuestGuiElement, size, null);
	}

	public bool IsDeedAvailable()
	{
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Quest.EmpireIndex);
		DepartmentOfScience departmentOfScience = guiEmpire.Empire.GetAgency<DepartmentOfScience>();
		// Only the Researched state counts, so a stage still being researched leaves the deed
		// unavailable.
		return departmentOfScience != null && departmentOfScience.GetTechnologyState(this.RelatedTechnologyStage.TechnologyStageDefinition) == ScienceConstructibleElement.State.Researched;
	}

	public bool IsDeedVisible()
	{
		foreach (MajorEmpire majorEmpire in Gui.Game.EnumerableMajorEmpires)
		{
			DepartmentOfScience departmentOfScience = majorEmpire.GetAgency<DepartmentOfScience>();
			if (departmentOfScience != null && departmentOfScience.GetTechnologyState(this.RelatedTechnologyStage.TechnologyStageDefinition) == ScienceConstructibleElement.State.Researched)
			{
				return true;
			}
		}
		return false;
	}

	private GuiTechnologyStage FindRelatedTechnologyStage()
	{
		Cyrotor.Unity.Framework.IDatabase<TechnologyStageDefinition> database = Databases.GetDatabase<TechnologyStageDefinition>(false);
		// Tags are tried in order; the first one naming a technology stage definition wins, and a
		// new wrapper is built for it.
		for (int i = 0; i < this.Quest.QuestDefinition.Tags.Length; i++)
		{
			TechnologyStageDefinition element = null;
			if (database.TryGetValue(this.Quest.QuestDefinition.Tags[i], out element))
			{
				return new GuiTechnologyStage(element);
			}
		}
		return null;
	}
}
