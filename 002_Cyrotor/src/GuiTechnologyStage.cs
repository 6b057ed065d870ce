/*
 * Wraps a technology stage, a numbered tier of a quadrant, for the research screen. The
 * constructor builds the stage's sorted visible unlocks and creates an empty list of member
 * technology wrappers, which is not filled in this class. Description chooses between locked,
 * unlocked and a special unlocked text based on the player's science state and
 * CurrentTechnologyCount, which reads a counter from the research simulation object. GetDeed finds
 * the deed quest tagged with the stage's name. The comparer is GuiTechnology2's nested type, but
 * this class holds its own static instance.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTechnologyStage : GuiWrapper, ITechnologyUnlocksProvider, IPoliticalImpactProvider
{
	public GuiTechnologyStage(TechnologyStageDefinition technologyStageDefinition) : base(technologyStageDefinition.Name)
	{
		this.TechnologyStageDefinition = technologyStageDefinition;
		this.BuildListOfUnlockedGuiUnlocks();
		// BuildListOfUnlockedGuiUnlocks runs before this list is created, so it must not touch
		// GuiTechnologies.
		this.GuiTechnologies = new List<GuiTechnology2>();
	}

	public List<GuiTechnology2> GuiTechnologies { get; private set; }

	public override string Title
	{
		get
		{
			if (string.IsNullOrEmpty(this.title))
			{
				this.title = Gui.Localize(this.guiElement.Title, new object[0]);
			}
			return this.title;
		}
	}

	public override string Description
	{
		get
		{
			DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			// True when the department does not report the stage's own name as Researched.
			bool notResearched = departmentOfScience.GetTechnologyState(this.TechnologyStageDefinition.Name) != ScienceConstructibleElement.State.Researched;
			bool definitionResearched = this.TechnologyStageDefinition.IsResearched(departmentOfScience.ResearchSimulationObjectWrapper);
			// The special text applies when the department reports the stage as researched, yet
			// the definition's IsResearched check fails and the player's count is below the
			// threshold. For example, count 3 against UnlockTechnologyCount 5. The text names the
			// advanced research law's title.
			if (this.CurrentTechnologyCount(Gui.PlayerEmpire) < this.UnlockTechnologyCount && !definitionResearched && !notResearched)
			{
				GuiLaw guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(DepartmentOfScience.AdvancedResearchLaw);
				return string.Format(Gui.Localize("%TechnologyStageUnlockedSpecialDescription"), guiLaw.Title);
			}
			// These are localization keys returned as is; only the special case above is localized
			// here.
			return (!notResearched) ? "%TechnologyStageUnlockedDescription" : "%TechnologyStageLockedDescription";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "TechnologyStage";
		}
	}

	public override string Category
	{
		get
		{
			return global::TechnologyStageDefinition.ReadOnlyCategory;
		}
	}

	public TechnologyStageDefinition TechnologyStageDefinition { get; private set; }

	public TechnologyQuadrantDefinition TechnologyQuadrantDefinition
	{
		get
		{
			return this.TechnologyStageDefinition.TechnologyQuadrant;
		}
	}

	public int StageNumber
	{
		get
		{
			return this.TechnologyStageDefinition.StageNumber;
		}
	}

	public int UnlockTechnologyCount
	{
		get
		{
			return this.TechnologyStageDefinition.UnlockTechnologyCount;
		}
	}

	public List<GuiUnlock> TechnologyUnlocks { get; private set; }

	public int PositionX { get; private set; }

	public int PositionY { get; private set; }

	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString result = StaticString.Empty;
			// Picks the politics of the strongest political event. Ties keep the earlier one, and
			// the result stays empty unless some Power is above zero.
			float highestPower = 0f;
			foreach (PopulationEventDefinition populationEventDefinition in this.TechnologyStageDefinition.PopulationEventDefinitions)
			{
				PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
				if (populationPoliticalEventDefinition != null)
				{
					if (populationPoliticalEventDefinition.Power > highestPower)
					{
						highestPower = populationPoliticalEventDefinition.Power;
						result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
					}
				}
			}
			return result;
		}
	}

	public override string ToString()
	{
		return string.Format("GuiTechnologyStage - {0}", this.Name);
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		string result;
		if (wordWrap)
		{
			// The word-wrapped form is the localized quadrant title followed by the stage as a
			// roman numeral, so stage 3 ends in " III".
			result = string.Format("{0} {1}", Gui.Localize("%" + this.TechnologyQuadrantDefinition.Name + "Title"), AgeUtils.ToRoman(this.StageNumber));
		}
		else
		{
			// Otherwise the localized quadrant title is truncated to fit the label while the "
			// III"-style suffix is kept.
			AgeUtils.TruncateStringWithSuffix(Gui.Localize("%" + this.TechnologyQuadrantDefinition.Name + "Title"), " " + AgeUtils.ToRoman(this.StageNumber), label, out result, new char[]
			{
				'.'
			});
		}
		return result;
	}

	public Quest GetDeed(Empire empire)
	{
		Quest result = null;
		StaticString name = this.TechnologyStageDefinition.Name;
		DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (departmentOfInternalAffairs != null)
		{
			// Returns the first deed quest that is not Invalid and whose definition tags contain
			// the stage name. The result is null when none matches or the empire has no
			// DepartmentOfInternalAffairs.
			foreach (Quest quest in departmentOfInternalAffairs.QuestJournal.GetQuestByCategory(QuestDefinition.CategoryDeed, null))
			{
				if (quest.State != QuestState.Invalid)
				{
					if (quest.QuestDefinition.Tags.Contains(name))
					{
						result = quest;
						break;
					}
				}
			}
		}
		return result;
	}

	public int CurrentTechnologyCount(Empire empire)
	{
		// Without a count property the count is 0, which is always below any positive
		// UnlockTechnologyCount in Description.
		if (StaticString.IsNullOrEmpty(this.TechnologyStageDefinition.CountPropertyName))
		{
			return 0;
		}
		DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		// The property value is a float and is truncated to an int.
		return (int)departmentOfScience.ResearchSimulationObjectWrapper.GetPropertyValue(this.TechnologyStageDefinition.CountPropertyName);
	}

	private void BuildListOfUnlockedGuiUnlocks()
	{
		this.TechnologyUnlocks = new List<GuiUnlock>();
		List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = this.TechnologyStageDefinition.GetUnlocksByTechnology();
		if (unlocksByTechnology == null)
		{
			return;
		}
		for (int i = 0; i < unlocksByTechnology.Count; i++)
		{
			if (!unlocksByTechnology[i].Hidden)
			{
				GuiUnlock guiUnlock = Gui.GuiWrapperProviderService.GetGuiUnlock(unlocksByTechnology[i].Element);
				if (guiUnlock != null)
				{
					this.TechnologyUnlocks.Add(guiUnlock);
				}
				else
				{
					Gui.LogWarning("[TechnologyUnlocks_Stage] Could not generate GuiUnlock for {0}", new object[]
					{
						unlocksByTechnology[i].GetType()
					});
				}
			}
		}
		// This static instance is separate from GuiTechnology2's and is created when the first
		// stage is built.
		if (GuiTechnologyStage.technologyUnlockComparer == null)
		{
			GuiTechnologyStage.technologyUnlockComparer = new GuiTechnology2.TechnologyUnlockComparer();
		}
		this.TechnologyUnlocks.Sort(GuiTechnologyStage.technologyUnlockComparer);
	}

	private string title;

	private static GuiTechnology2.TechnologyUnlockComparer technologyUnlockComparer = null;
}
