/*
 * Presents one ground-battle troop type of an empire for the GUI. Each combat stat is read from an
 * empire property whose name is a format template filled with the troop type. The title and main
 * image come from a GUI element specific to the faction's affinity, while GetCommonImage uses one
 * element shared by all affinities for that type. The four-argument constructor also records the
 * troop's side and its placement on screen in a battle.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiTroop : GuiWrapper, ITroopInfoProvider
{
	/// <summary>
	/// Runs the two-argument constructor first; IsAttacker and IsOnLeft stay false when that
	/// constructor is called directly.
	/// </summary>
	public GuiTroop(Empire empire, GroundBattleTroopType type, bool isAttacker, bool isOnLeft) : this(empire, type)
	{
		this.IsAttacker = isAttacker;
		this.IsOnLeft = isOnLeft;
	}

	private string guiElementName = string.Empty;
	
	private string commonGuiElementName = string.Empty;

	/// <summary>
	/// The base binds by faction name, but Title and GetImage use guiElementName instead.
	/// </summary>
	public GuiTroop(Empire empire, GroundBattleTroopType type) : base(empire.Faction.Name)
	{
		this.Empire = empire;
		this.TroopType = type;
		// Names join "Troop", the enum name and the affinity name; for example, Tank gives
		// "TroopTank" followed by the affinity, and the common name below gives "TroopTankCommon".
		this.guiElementName = "Troop" + this.TroopType + this.Empire.Faction.Affinity.Name;
		this.commonGuiElementName = "Troop" + this.TroopType + "Common";
	}

	public Empire Empire { get; private set; }

	public GroundBattleTroopType TroopType { get; private set; }

	public bool IsAttacker { get; private set; }

	public bool IsOnLeft { get; private set; }

	public override string Title
	{
		get
		{
			return Gui.GetTitle(this.guiElementName);
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryTroop";
		}
	}

  public float MaxHealth {
      get {
          // The property name is the template with the troop type's name substituted; the stats
          // below use the same pattern.
          return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxHealth, this.TroopType.ToString()));
      }
  }

	public float MinDamage
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMinDamages, this.TroopType.ToString()));
		}
	}

	public float MaxDamage
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeMaxDamages, this.TroopType.ToString()));
		}
	}

	public float ManPowerCost
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerCost, this.TroopType.ToString()));
    }
	}

	public float MultiplierAgainstInfantry
	{
		get
		{
			// Multiplier templates take two slots: the attacking type first, then the target type.
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, this.TroopType.ToString(), GroundBattleTroopType.Infantry.ToString()));
		}
	}

	public float MultiplierAgainstTank
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, this.TroopType.ToString(), GroundBattleTroopType.Tank.ToString()));
		}
	}

	public float MultiplierAgainstPlane
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, this.TroopType.ToString(), GroundBattleTroopType.Plane.ToString()));
		}
	}

	public float ImprovementDestructionBonus
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeImprovementDestructionProbabilityBonus, this.TroopType.ToString()));
		}
	}

	public float PopulationDestructionBonus
	{
		get
		{
			return this.Empire.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypePopulationDestructionProbabilityBonus, this.TroopType.ToString()));
		}
	}

	public bool IsUnlocked()
	{
		// Asks the empire's DepartmentOfDefense on every call, so the result reflects the current
		// unlock state.
		return this.Empire.GetAgency<DepartmentOfDefense>().HasUnlockedTroopType(this.TroopType, null);
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.guiElementName, size, null);
	}

	public Texture2D GetCommonImage(StaticString size)
	{
		return Gui.GetTexture(this.commonGuiElementName, size, null);
	}
}
