/*
 * Wraps a simulation Ship for the GUI: every property reads the wrapped ship, or its design, each
 * time it is called, and turns the values into numbers or formatted strings for panels and
 * tooltips. When a ship is camouflaged and the active player does not own it, Role, Title and
 * GetImage use a camouflage design from the pirates service instead of the real one. GetStatValue
 * picks a formatted stat by name through reflection. Range efficiencies are written into one
 * static dictionary that every instance shares.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class GuiShip : GuiWrapper, IShipInfoProvider, IShipResourceTransferInfoProvider, IPropertiesProvider, IUpkeepProvider, IRangeEfficiencyProvider
{
	public enum ShipEfficiencyRange
	{
        /// <summary>
        /// 远
        /// </summary>
        Long,
        /// <summary>
        /// 中
        /// </summary>
        Medium,
        /// <summary>
        /// 近
        /// </summary>
        Short,
        /// <summary>
        /// 最大射程
        /// </summary>
        Max
	}

	/// <summary>
	/// Shared by all instances: each ComputeRangeEfficiencies call fills and returns this same
	/// object, so a caller holding an earlier result sees it change on the next call.
	/// </summary>
	public static Dictionary<StaticString, float> RangeEfficienciesDictionary = new Dictionary<StaticString, float>();

	private static readonly StaticString ReadOnlyShipStateLockedInGarrisonFromDamageTag = new StaticString("ShipStateLockedInGarrisonFromDamage");

	private static readonly StaticString ReadOnlyShipStateLockedInGarrisonFromColonizationTag = new StaticString("ShipStateLockedInGarrisonFromColonization");

	private static readonly int MothershipNameDigitModulo = 30;

	private Dictionary<StaticString, float> upkeepValues;

	private ShipDesign camouflagedDesign;

	private IPlayerControllerRepositoryService playerControllerRepositeryService;

	public Ship Ship { get; private set; }

	public ShipDesign ShipDesign
	{
		get
		{
			if (Ship != null)
			{
				return Ship.ShipDesign;
			}
			return null;
		}
	}

	/// <summary>
	/// Fetched once from the pirates service and then cached, so later calls return the same design
	/// for this wrapper.
	/// </summary>
	public ShipDesign CamouflagedShipDesign
	{
		get
		{
			if (camouflagedDesign == null)
			{
				IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
				Game.AssertNotNull(piratesManagementService);
				camouflagedDesign = piratesManagementService.GetCamouflagedDesign(Ship);
			}
			return camouflagedDesign;
		}
	}

	/// <summary>
	/// Returns GameEntityGUID.Zero rather than throwing when no ship is wrapped.
	/// </summary>
	public virtual GameEntityGUID GUID
	{
		get
		{
			if (Ship != null)
			{
				return Ship.GUID;
			}
			return GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			if (Ship != null)
			{
				return Ship.Empire;
			}
			return null;
		}
	}

	public override string Category => "CategoryShip";

	public override string TooltipClass => "Ship";

	public StaticString Role
	{
		get
		{
			// Non-owners of a camouflaged ship get the camouflage design's role; owners always see
			// the real one.
			if (IsCamouflaged && !IsPlayerOwner)
			{
				return CamouflagedShipDesign.Role.Name;
			}
			return ShipDesign.Role.Name;
		}
	}

	public StaticString Size => Ship.GetDescriptorNameFromType(global::Ship.ShipSizeDescriptorType);

	public StaticString Level
	{
		get
		{
			// Automated ships get an empty level instead of a ShipLevel descriptor.
			if (Ship.IsAutomated)
			{
				return StaticString.Empty;
			}
			return Ship.GetDescriptorNameFromType("ShipLevel");
		}
	}

	public float CurrentExperience => Ship.GetPropertyValue(SimulationProperties.Ship.Experience);

	public float NextLevelExperience => Ship.NextLevelRequestedExperience;

	public float ExperiencePerTurn => Ship.ExperiencePerTurn;

	public float CurrentProbeStock
	{
		get
		{
			float shipProbeStock = Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
			return shipProbeStock;
		}
	}

	/// <summary>
	/// Uses -1 as a "no probe capacity" value whenever the stored maximum is zero or negative.
	/// </summary>
	public float MaximumProbeStock
	{
		get
		{
			float maximumShipProbeStock = Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
			if (maximumShipProbeStock > 0f)
			{
				return maximumShipProbeStock;
			}
			return -1f;
		}
	}

	public string ExpeditionPower
	{
		get
		{
			// Same property as MaximumProbeStock, but formatted as text, with an empty string
			// instead of -1.
			float maximumShipProbeStock = Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
			if (maximumShipProbeStock > 0f)
			{
				return maximumShipProbeStock.ToString(0);
			}
			return string.Empty;
		}
	}

	public string AutomatedShipCargo
	{
		get
		{
			// Growth stock takes priority: population on board is listed only when the growth
			// stock is not positive, joined by single spaces as count and affinity symbol pairs.
			if (Ship.IsAutomated)
			{
				float automatedShipGrowthStock = Ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
				if (automatedShipGrowthStock > 0f)
				{
					return $"{automatedShipGrowthStock.ToString(0)}[foodColored]";
				}
				string populationOnBoardText = string.Empty;
				for (int i = 0; i < Ship.PopulationOnBoard.Length; i++)
				{
					if (!string.IsNullOrEmpty(populationOnBoardText))
					{
						populationOnBoardText += " ";
					}
					TransitingPopulation transitingPopulation = Ship.PopulationOnBoard[i];
					populationOnBoardText += $"{transitingPopulation.Count} {Gui.GetSymbolString(transitingPopulation.Affinity)}";
				}
				return populationOnBoardText;
			}
			return string.Empty;
		}
	}

	public bool IsMercenary
	{
		get
		{
			if (Ship != null)
			{
				return Ship.IsMercenary;
			}
			return false;
		}
	}

	public bool IsCamouflaged
	{
		get
		{
			if (Ship != null)
			{
				return Ship.IsCamouflaged;
			}
			return false;
		}
	}

	public string ShipStatHealthProperty
	{
		get
		{
			// Regeneration per turn is added to the text only while health is below its maximum;
			// at full health it shows just current/maximum.
			if (Health < MaximumHealth)
			{
				return string.Format("{0}/{1}  [blue-gray]{2}/[turn]" + "#REVERT#", Health.ToString(0), MaximumHealth.ToString(0), HealthRegenPercentage.ToString(0, percent: true, signed: true));
			}
			return $"{Health.ToString(0)}/{MaximumHealth.ToString(0)}";
		}
	}

	public string ShipStatManpowerProperty
	{
		get
		{
			if (Manpower < MaximumManpower)
			{
				return string.Format("{0}/{1}  [blue-gray]{2}/[turn]" + "#REVERT#", Manpower.ToString(0), MaximumManpower.ToString(0), ManpowerRegenPercentage.ToString(0, percent: true, signed: true));
			}
			return $"{Manpower.ToString(0)}/{MaximumManpower.ToString(0)}";
		}
	}

	public string ShipStatManpowerOptionalCostProperty
	{
		get
		{
			object[] formatArgs = new object[2]
			{
				null,
				null
			};
			// Only the first format slot is filled, giving a range from 0 to the maximum manpower.
			float maximumShipManpower = Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
			formatArgs[0] = maximumShipManpower.ToString(0);
			return string.Format("0 - {0}", formatArgs);
		}
	}

	public string ShipStatMovementProperty
	{
		get
		{
			object[] formatArgs = new object[2]
			{
				null,
				null
			};
			float movement = Ship.GetPropertyValue(SimulationProperties.Ship.Movement);
			formatArgs[0] = movement.ToString(0);
			movement = Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
			formatArgs[1] = movement.ToString(0);
			return string.Format("{0}/{1}", formatArgs);
		}
	}

	public string ShipStatCommandPointsProperty => CommandPoints.ToString();

	public string ShipStatOffensiveMilitaryPowerProperty => Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0);

	public string ShipStatDefensiveMilitaryPowerProperty => Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0);

	public float Health => GetPropertyValue(SimulationProperties.Ship.Health);

	public float MaximumHealth => GetPropertyValue(SimulationProperties.Ship.MaximumHealth);

	/// <summary>
	/// The flat regeneration is turned into a fraction of maximum health and added to the ratio;
	/// for example ratio 0.05, flat 20 and maximum 400 give 0.05 + 20/400 = 0.10. Math.Max keeps
	/// the divisor at least 1 when maximum health is zero.
	/// </summary>
	public float HealthRegenPercentage => Ship.HealthRegenerationRatio + Ship.FlatHealthRegeneration / System.Math.Max(1f, MaximumHealth);

	public float Manpower => GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);

	public float MaximumManpower => GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);

	public float ManpowerRegenPercentage
	{
		get
		{
			// The negated comparison also returns 0 when the maximum is NaN, not only when it is
			// zero or negative.
			if (!(MaximumManpower > 0f))
			{
				return 0f;
			}
			return GetPropertyValue(SimulationProperties.Ship.NetShipManpower) / MaximumManpower;
		}
	}

	public int CommandPoints => Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Ship.CommandPoints));

	/// <summary>
	/// The per-weapon damage values come through ShipDesign.Ship, not through the wrapped Ship's
	/// own properties.
	/// </summary>
	public float KineticPower => ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);

	public float MissilePower => ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);

	public float LaserPower => ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);

	public float BeamPower => ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);

	public float FighterUnitsCount => Ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);

	public float BomberUnitsCount => Ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);

	public float PlatingAbsorption
	{
		get
		{
			float absorption = ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
			float hullWeakness = ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
			// The result is absorption's share of absorption plus weakness; for example 30 and 70
			// give 0.3. A sum that is not positive returns 0 instead of dividing.
			if (!(absorption + hullWeakness > 0f))
			{
				return 0f;
			}
			return absorption / (absorption + hullWeakness);
		}
	}

	public float ShieldAbsorption
	{
		get
		{
			float absorption = ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
			float hullWeakness = ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
			if (!(absorption + hullWeakness > 0f))
			{
				return 0f;
			}
			return absorption / (absorption + hullWeakness);
		}
	}

	public override string Title
	{
		get
		{
			if (IsCamouflaged && !IsPlayerOwner)
			{
				return GetTitle(Ship, CamouflagedShipDesign);
			}
			return GetTitle(Ship, ShipDesign);
		}
	}

	public float MaximumLifeforceTransferPerTurn
	{
		get
		{
			// A ship without an empire is measured against the GUI player's empire.
			if (Ship.Empire != null)
			{
				return Ship.GetMaximumLifeforcePerTurn(Ship.Empire);
			}
			return Ship.GetMaximumLifeforcePerTurn(Gui.PlayerEmpire);
		}
	}

	public float LifeforceTransferPerTurn => 0f;

	public string Upkeep => $"{Ship.GarrisonMoneyUpkeep} [upkeepColored]";

	public float UpkeepTotalValue => Ship.GarrisonMoneyUpkeep;

	public Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			// One dictionary is kept per wrapper, holding only the money entry, and its value is
			// overwritten with the current garrison upkeep on every read.
			if (upkeepValues == null)
			{
				upkeepValues = new Dictionary<StaticString, float>();
				upkeepValues.Add(DepartmentOfTheTreasury.Resources.EmpireMoney, 0f);
			}
			upkeepValues[DepartmentOfTheTreasury.Resources.EmpireMoney] = Ship.GarrisonMoneyUpkeep;
			return upkeepValues;
		}
	}

	public bool IsPlayerOwner
	{
		get
		{
			// The service is looked up on first use and kept. With no ship, Empire is null, so the
			// result depends on whether the active controller's empire is also null.
			if (playerControllerRepositeryService == null)
			{
				playerControllerRepositeryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.AssertNotNull(playerControllerRepositeryService);
			}
			return playerControllerRepositeryService.ActivePlayerController.Empire == Empire;
		}
	}

	public bool IsLockedInGarrisonFromColonization
	{
		get
		{
			// Both lock reasons are checked only while the ship is locked in garrison and has a
			// simulation object; the tag then tells which reason applies.
			if (Ship != null && Ship.IsLockedInGarrison && Ship.SimulationObject != null)
			{
				return Ship.SimulationObject.Tags.Contains(ReadOnlyShipStateLockedInGarrisonFromColonizationTag);
			}
			return false;
		}
	}

	public bool IsLockedInGarrisonFromDamage
	{
		get
		{
			if (Ship != null && Ship.IsLockedInGarrison && Ship.SimulationObject != null)
			{
				return Ship.SimulationObject.Tags.Contains(ReadOnlyShipStateLockedInGarrisonFromDamageTag);
			}
			return false;
		}
	}

	/// <summary>
	/// The ship's name goes to the base wrapper, so ship must not be null here.
	/// </summary>
	public GuiShip(Ship ship)
		: base(ship.Name)
	{
		Ship = ship;
	}

	/// <summary>
	/// Precedence: a user-given name, then a mothership name keyed by instance index, then the
	/// given design, then the ship's own design.
	/// </summary>
	public static string GetTitle(Ship ship, ShipDesign design = null)
	{
		if (ship == null)
		{
			return string.Empty;
		}
		if (!string.IsNullOrEmpty(ship.UserName))
		{
			return ship.UserName;
		}
		if (ship != null && ship is Mothership)
		{
			Mothership mothership = ship as Mothership;
			// The index is wrapped into 30 keys; for example index 47 gives 47 % 30 = 17, so the
			// key is "%MothershipShipDesignInstance17Title".
			return Gui.Localize("%MothershipShipDesignInstance" + mothership.InstanceIndex % (ulong)MothershipNameDigitModulo + "Title");
		}
		if (design != null)
		{
			return design.LocalizedName;
		}
		return ship.ShipDesign.LocalizedName;
	}

	public static Dictionary<StaticString, float> ComputeRangeEfficiencies(Ship ship)
	{
		// Returns null, leaving the shared dictionary untouched, for a missing or disposed ship.
		if (ship == null || ship.Disposed)
		{
			return null;
		}
		ship.ComputeRangeEfficiencies(RangeEfficienciesDictionary);
		return RangeEfficienciesDictionary;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		// Motherships never show a revision number; other ships show it only when
		// DisplayedRevision is above 1.
		bool showsRevision = Ship == null || !(Ship is Mothership);
		string title = Title;
		string truncString = title;
		// With word wrap the revision is appended with a space (revision 3 gives "Title 3") and
		// nothing is cut; otherwise the title is cut to fit the label, keeping room for the
		// revision suffix when one is shown.
		if (wordWrap)
		{
			if (ShipDesign.DisplayedRevision > 1 && showsRevision)
			{
				truncString = title + " " + ShipDesign.DisplayedRevision;
			}
		}
		else if (ShipDesign.DisplayedRevision > 1 && showsRevision)
		{
			string suffix = ShipDesign.DisplayedRevision.ToString();
			AgeUtils.TruncateStringWithSuffix(title, suffix, label, out truncString);
		}
		else
		{
			AgeUtils.TruncateString(title, label, out truncString);
		}
		return truncString;
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Non-owners of a camouflaged ship see the camouflage hull texture, and the mothership
		// lookup below is skipped.
		if (IsCamouflaged && !IsPlayerOwner)
		{
			return Gui.GetTexture(CamouflagedShipDesign.HullGuiElementName, size);
		}
		if (ShipDesign.IsMothershipDesign)
		{
			GuiElement guiElement = Gui.GetGuiElement(ShipDesign.HullGuiElementName);
			if (guiElement != null && !string.IsNullOrEmpty(guiElement.Icons[size]))
			{
				// The dynamic texture name joins the hull icon for this size, "Level" and the
				// mothership level; if no such texture is found, the plain hull texture below is
				// used.
				string name = guiElement.Icons[size] + "Level" + Ship.GetPropertyValue(SimulationProperties.Mothership.MothershipLevel);
				Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(name);
				if (texture2D != null)
				{
					return texture2D;
				}
			}
		}
		return Gui.GetTexture(ShipDesign.HullGuiElementName, size);
	}

	/// <summary>
	/// Returns 0 when no ship is wrapped; several stat properties go through this rather than
	/// reading Ship directly.
	/// </summary>
	public virtual float GetPropertyValue(StaticString propertyName)
	{
		if (Ship != null)
		{
			return Ship.GetPropertyValue(propertyName);
		}
		return 0f;
	}

	public string GetStatValue(StaticString statName, bool formatHighAmount = false)
	{
		// The stat name is turned into a property name by adding "Property"; for example
		// "ShipStatHealth" reads ShipStatHealthProperty. Only a float result is passed to
		// Gui.FormatAmount, and only when formatHighAmount is set.
		object value = GetType().GetProperty(statName + "Property").GetValue(this, null);
		if (value is float && formatHighAmount)
		{
			return Gui.FormatAmount((float)value, true, false, false);
		}
		return (string)value;
	}

	/// <summary>
	/// Returns the shared static dictionary, or null for a missing or disposed ship.
	/// </summary>
	public Dictionary<StaticString, float> GetRangeEfficiencies()
	{
		return ComputeRangeEfficiencies(Ship);
	}
}
