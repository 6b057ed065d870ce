/*
 * Presents one colonized star system to the interface. Its getters read simulation properties and
 * empire agencies when called, so each one reflects the current game state rather than a snapshot.
 * Name, status and troop strings are built from localization keys. The income getters hand back
 * simulation property names for a caller to resolve. FormatTroops calls GetTroopCount for each
 * troop type the empire has unlocked and joins the results in the reusable line field.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

using UnityEngine;

public class GuiColonizedStarSystem : GuiWrapper, IOwnershipProvider, ISystemDefenseProvider
{
	public static readonly string OwnershipLocalization = "%PanelFeatureOwnershipValueWithDelta";

	public static readonly StaticString TroopLookupFormat = new StaticString("Troop{0}Common");

	/// <summary>
	/// The two formats differ only by a leading space, which separates an entry from the one before
	/// it when they are joined.
	/// </summary>
	private static readonly StaticString TroopDisplayFormat = new StaticString("[blue-gray]{0}#REVERT#{1}");
	private static readonly StaticString TroopDisplayFormatSpace = new StaticString(" [blue-gray]{0}#REVERT#{1}");

	/// <summary>
	/// Set in the constructor and set again at the start of FormatTroops, so that method works with
	/// the empire's agency as it is at call time.
	/// </summary>
	private DepartmentOfDefense departmentOfDefense = null;
	/// <summary>
	/// Scratch buffer for FormatTroops. It is emptied at the start of every call, so its contents
	/// only hold until the next call.
	/// </summary>
	private string line = string.Empty;

	public GuiColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
		: base(colonizedStarSystem.Name)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public virtual GameEntityGUID GUID
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.GUID;
			}

			return GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.Empire;
			}

			return null;
		}
	}

	public string Status
	{
		get
		{
			// Only colonies show a level. A system with a mothership gets its own format, and any
			// other state falls through to the outpost title.
			if (this.ColonizedStarSystem.State == StarSystemState.Colony)
			{
				if (this.ColonizedStarSystem is ExploitedStarSystem)
				{
					return string.Format(Gui.Localize("%SystemListTableMothershipFormat"), this.ColonizedStarSystem.Level.ToString());
				}
				return string.Format(Gui.Localize("%SystemListTableColonyFormat"), this.ColonizedStarSystem.Level.ToString());
			}
			// This key is returned as it is; unlike the colony branches, it does not go through
			// Gui.Localize.
			return "%ColonizedStarSystemStateOutpostTitle";
		}
	}

	public string LocalizedName
	{
		get
		{
			ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
			if (exploitedStarSystem == null)
			{
				return this.ColonizedStarSystem.LocalizedName;
			}
			// For a system with a mothership, the name combines the localized ship title and the
			// localized system name through the format key.
			GuiShip guiShip = new GuiShip(exploitedStarSystem.Mothership);
			return string.Format(Gui.Localize("%SystemListTableAttachedMothershipFormat"), Gui.Localize(guiShip.Title), Gui.Localize(this.ColonizedStarSystem.LocalizedName));
		}
	}

	public float Population
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Population);
		}
	}

	public float Happiness
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
		}
	}

	public virtual Hero AssignedHero
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.AssignedHero;
			}

			return null;
		}
	}

	/// <summary>
	/// The income getters return simulation property names, not numbers; whoever uses a name must
	/// look the value up on the system.
	/// </summary>
	public string FoodIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemGrowth;
		}
	}

	public string IndustryIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemProduction;
		}
	}

	public string ScienceIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemResearch;
		}
	}

	public string DustIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemMoney;
		}
	}

	public string PrestigeIncome
	{
		get
		{
			return SimulationProperties.StarSystem.NetSystemEmpirePoint;
		}
	}

	public string ResourcesIncome
	{
		get
		{
			return string.Empty;
		}
	}

	public string ConstructionQueue
	{
		get
		{
			ConstructionQueue constructionQueue = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(this.ColonizedStarSystem);
			// An empty queue gives an empty string; otherwise only the first pending construction
			// is named.
			if (constructionQueue.PendingConstructions.Count == 0)
			{
				return string.Empty;
			}
			return Gui.GetTitle(constructionQueue.PendingConstructions[0].ConstructibleElement.Name);
		}
	}

	public int Policy
	{
		get
		{
			return 0;
		}
	}

	public int Hangar
	{
		get
		{
			DepartmentOfDefense departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				Hangar hangar = departmentOfDefense.GetHangar(this.ColonizedStarSystem);
				// Counts every ship held in this system's hangar.
				return hangar.Ships.Count;
			}

			return 0;
		}
	}

	public float DefenseStock
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		}
	}

	public float DefenseMax
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
		}
	}

	public float DefenseNet
	{
		get
		{
			return this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower);
		}
	}

	public float DefenseRatio
	{
		get
		{
			float defenseMax = this.DefenseMax;
			// A maximum of zero or less gives 0 instead of a division; for example, a stock of 40
			// with a maximum of 80 gives 0.5.
			if (defenseMax > 0)
			{
				return this.DefenseStock / defenseMax;
			}
			return 0;
		}
	}

	public float GetOwnership()
	{
		return this.ColonizedStarSystem.GetOwnership();
	}

	public float GetOwnershipPerTurn()
	{
		return this.ColonizedStarSystem.GetOwnershipDelta();
	}

	public string Owner()
	{
		GuiEmpire ownerEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Empire);

		return ownerEmpire.GetLeaderName(this.ColonizedStarSystem.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle");
	}

	/// <summary>
	/// Splits the system's manpower stock across troop types by each type's weight in the empire,
	/// then turns the share into units by the troop cost.
	/// </summary>
	public int GetTroopCount(GroundBattleTroopType troopType)
	{
		if (this.ColonizedStarSystem.Empire != null)
		{
			DepartmentOfDefense dod = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
			float weightSum = dod.GetTroopTotalWeight();
            // When the total weight is zero, the ratio is 0, so no troop type receives a share.
            float weightRatio = weightSum == 0.0f ? 0.0f : dod.GetTroopWeight(troopType) / weightSum;
			float systemManpower = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
			float troopCost = dod.GetTroopCost(troopType);
			// Example: a weight of 2 out of a total of 4 gives a ratio of 0.5; with 300 manpower
			// and a cost of 50, the result is round(0.5 × 300 / 50) = 3.
			return Mathf.RoundToInt(weightRatio * systemManpower / troopCost);
		}
		return 0;
	}

	public string FormatTroops()
	{
		line = string.Empty;
		this.departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		// Troop types are walked by integer index and cast to the enum, so entries appear in the
		// order of the enum's numeric values.
		for (int k = 0; k < GroundBattle.TroopTypeCount; k++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)k;
			if (this.departmentOfDefense.HasUnlockedTroopType(troopType))
			{
				int troopCount = this.GetTroopCount(troopType);
				// The icon element name comes from TroopLookupFormat filled with the enum name,
				// giving "Troop", then the type, then "Common".
				ExtendedGuiElement logo = Gui.GetExtendedGuiElement(string.Format(TroopLookupFormat, troopType.ToString()));
				// The spaced format is chosen by index, not by whether anything has been appended
				// yet. If type 0 is not unlocked, the first entry shown still starts with a space.
				if (k > 0)
				{
					line += string.Format(TroopDisplayFormatSpace, logo.SymbolString, troopCount.ToString());
				}
				else
				{
					line += string.Format(TroopDisplayFormat, logo.SymbolString, troopCount.ToString());
				}
			}
		}
		return line;
	}
}
