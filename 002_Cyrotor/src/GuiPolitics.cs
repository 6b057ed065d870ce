/*
 * Presents a politics definition, optionally tied to a population's active politics. It builds a
 * colored title from its gui element, looks up the matching senator and the experience score in
 * the player's senate, and orders instances by name for sorting. Experience titles come from the
 * first database status whose range contains the normalized experience.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiPolitics : GuiWrapper, IPoliticsAffectingEventsProvider, IComparable, IComparable<GuiPolitics>
{
	private PoliticsGuiElement politicsGuiElement;

	public GuiPolitics(PoliticsDefinition politicsDefinition) : base(politicsDefinition.Name)
	{
		this.PoliticsDefinition = politicsDefinition;
		this.politicsGuiElement = (this.guiElement as PoliticsGuiElement);
	}

	public GuiPolitics(PopulationActivePolitics activePolitics) : base(activePolitics.Politics.Name)
	{
		this.PoliticsDefinition = activePolitics.Politics;
		this.politicsGuiElement = (this.guiElement as PoliticsGuiElement);
		this.PopulationActivePolitics = activePolitics;
	}

	public PoliticsDefinition PoliticsDefinition { get; private set; }

	public PopulationActivePolitics PopulationActivePolitics { get; private set; }

	public Senator Senator
	{
		get
		{
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Senate senate = departmentOfDomesticAffairs.Senate;
			// Linear search by politics name; returns null when no senator matches.
			foreach (Senator senator in senate.Senators)
			{
				if (senator.Politics.Name == this.Name)
				{
					return senator;
				}
			}
			return null;
		}
	}

	public override string Title
	{
		get
		{
			Gui.Assert(this.politicsGuiElement != null);
			// Wraps the symbol and the base title in color markup closed by #REVERT#; BaseTitle
			// gives the plain text.
			return AgeUtils.ColorToHexaKey(this.politicsGuiElement.Color) + this.politicsGuiElement.SymbolString + " " + base.Title + "#REVERT#";
		}
	}

	public string BaseTitle
	{
		get { return base.Title; }
	}

	public override string TooltipClass
	{
		get { return "Politics"; }
	}

	public override string Category
	{
		get { return "CategoryPolitics"; }
	}

	public string PoliticsAffectingEvents
	{
		get { return this.politicsGuiElement.PoliticsAffectingEvents; }
	}

	public static string FindExperienceTitle(float normalizedValue)
	{
		IDatabase<PoliticsExperienceStatusDefinition> database = Databases.GetDatabase<PoliticsExperienceStatusDefinition>(false);
		// When ranges overlap, database order decides which status wins; returns an empty string
		// when none matches.
		foreach (PoliticsExperienceStatusDefinition item in database)
		{
			if (item.InRange(normalizedValue))
			{
				return Gui.GetTitle(item.Name);
			}
		}
		return string.Empty;
	}

	public GameObject LoadModel()
	{
		return this.politicsGuiElement.LoadModel();
	}

	public void FindExperienceInformation(out float currentExperience, out float maximumExperience, out string title)
	{
		Senate senate = Gui.PlayerEmpire.GetSenat();
		Gui.AssertNotNull(senate);
		currentExperience = senate.GetPoliticsExperience(PoliticsDefinition);
		maximumExperience = PoliticsDefinition.FindMaximumPoliticsExperienceScore();
		// Normalized as current over maximum, e.g. 30 of 120 gives 0.25. A maximum of 0 makes the
		// float division return infinity, or NaN when current is also 0.
		title = FindExperienceTitle(currentExperience / maximumExperience);
	}

	public int CompareTo(object obj)
	{
		// An object that is not a GuiPolitics makes this cast throw InvalidCastException.
		return CompareTo((GuiPolitics)obj);
	}

	public int CompareTo(GuiPolitics other)
	{
		if(Name == other.Name)
		{
			return 0;
		}
		return Name.CompareTo(other.Name);
	}
}
