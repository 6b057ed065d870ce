/*
 * Presents one ship taking part in an encounter and reads almost every stat from the encounter
 * data through GetPropertyValue, which returns 0 once the ship is gone or disposed. When the ship
 * is camouflaged, is not the active player's, and camouflage handling is on, the title, role and
 * image come from a camouflaged design. That design is resolved lazily by GUID through the game
 * entity repository. Weapon powers and absorptions are read from the real design's Ship rather
 * than from the encounter data. Several interface members return fixed placeholder values.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiBattleShip : GuiWrapper, IShipInfoProvider, IShipResourceTransferInfoProvider, IPropertiesProvider, IRangeEfficiencyProvider
{
	 
	/// <summary>
	/// The base wrapper name is the ship GUID's string form.
	/// </summary>
	public GuiBattleShip(IEncounterShipRequestedData shipData, bool groupDestroyed, bool handleCamouflage = true) : base(shipData.ShipGUID.ToString())
	{
		this.ShipData = shipData;
		this.GroupDestroyed = groupDestroyed;
		this.HandleCamouflage = handleCamouflage;
	}

		public IEncounterShipRequestedData ShipData { get; private set; }

		public GameEntityGUID GUID
	{
		get
		{
			return this.ShipData.ShipGUID;
		}
	}

		public ShipDesign ShipDesign
	{
		get
		{
			return this.ShipData.ShipDesign;
		}
	}

		/// <summary>
		/// A found design is cached after the first call; a lookup that finds nothing leaves the
		/// field null, so it is retried on the next call.
		/// </summary>
		public ShipDesign CamouflagedShipDesign
	{
		get
		{
			if (this.camouflagedDesign == null)
			{
				IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
				Game.AssertNotNull(minorManagementService);
				this.camouflagedDesign = this.GetShipDesignFromGUID(this.ShipData.CamouflagedShipDesignGUID);
			}
			return this.camouflagedDesign;
		}
	}

		public bool HandleCamouflage { get; private set; }

	
	/// <summary>
	/// All three conditions must hold. A player's own camouflaged ships and wrappers built with
	/// handleCamouflage false always show the real design.
	/// </summary>
	public bool ShowCamouflage
	{
		get
		{
			return this.IsCamouflaged && !this.IsPlayerOwner && this.HandleCamouflage;
		}
	}

		public bool IsReallyIncluded
	{
		get
		{
			return this.ShipData.ActiveInEncounter;
		}
	}

		public bool IsDestroyed
	{
		get
		{
			return this.ShipData.Status == EncounterEntityStatus.Destroyed;
		}
	}

		public bool IsResurrected
	{
		get
		{
			return this.ShipData.Status == EncounterEntityStatus.Resurrected;
		}
	}

		public bool IsCaptured
	{
		get
		{
			return this.ShipData.Status == EncounterEntityStatus.Deactivated;
		}
	}

	
	public override string Category
	{
		get
		{
			return "CategoryShip";
		}
	}

	
	public override Color Color
	{
		get
		{
			if (this.Empire == null)
			{
				Gui.LogError("Trying to get the color of a GuiBattleShip with no Empire.");
				return Color.magenta;
			}
			return this.Empire.Color;
		}
	}

		public Empire Empire
	{
		get
		{
			return this.ShipData.Empire;
		}
	}

		/// <summary>
		/// The real design and role are checked first even when camouflage applies, so a missing
		/// real role returns null. With camouflage shown, an unresolved camouflaged design also
		/// returns null.
		/// </summary>
		public StaticString Role
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the Role of a GuiBattleShip with no ShipDesign.");
				return null;
			}
			if (this.ShipDesign.Role == null)
			{
				Gui.LogError("Trying to get the Role of a GuiBattleShip with no Role in its ShipDesign.");
				return null;
			}
			if (this.ShowCamouflage)
			{
				return (this.CamouflagedShipDesign != null) ? this.CamouflagedShipDesign.Role.Name : null;
			}
			return this.ShipDesign.Role.Name;
		}
	}

		/// <summary>
		/// Always taken from the real design; camouflage does not change the size.
		/// </summary>
		public StaticString Size
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the Size of a GuiBattleShip with no ShipDesign.");
				return null;
			}
			if (this.ShipDesign.Ship == null)
			{
				Gui.LogError("Trying to get the Size of a GuiBattleShip with no Ship in its ShipDesign.");
				return null;
			}
			return this.ShipDesign.Ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);
		}
	}

		public StaticString Level
	{
		get
		{
			return this.ShipData.LevelName;
		}
	}

		public float CurrentExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.Experience);
		}
	}

		public float NextLevelExperience
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.NextLevelRequestedExperience);
		}
	}

		/// <summary>
		/// Fixed values for the info-provider interfaces; the probe stocks use -1.
		/// </summary>
		public float ExperiencePerTurn
	{
		get
		{
			return 0f;
		}
	}

		public float CurrentProbeStock
	{
		get
		{
			return -1f;
		}
	}

		public float MaximumProbeStock
	{
		get
		{
			return -1f;
		}
	}

		public string ExpeditionPower
	{
		get
		{
			return string.Empty;
		}
	}

		public string AutomatedShipCargo
	{
		get
		{
			return string.Empty;
		}
	}

		public bool IsMercenary
	{
		get
		{
			return this.ShipData.Ship != null && this.ShipData.Ship.IsMercenary;
		}
	}

		public bool IsCamouflaged
	{
		get
		{
			return this.ShipData != null && this.ShipData.IsCamouflaged;
		}
	}

		public string ShipStatOffensiveMilitaryPowerProperty
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0, false, false);
		}
	}

		public string ShipStatDefensiveMilitaryPowerProperty
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0, false, false);
		}
	}

		public string ShipStatManpowerProperty
	{
		get
		{
			// Built as "current/maximum", e.g. a stock of 12 and a maximum of 20 give "12/20";
			// health below uses the same pattern.
			return string.Format("{0}/{1}", this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock).ToString(0, false, false), this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false));
		}
	}

		public string ShipStatHealthProperty
	{
		get
		{
			return string.Format("{0}/{1}", this.Health.ToString(0, false, false), this.MaximumHealth.ToString(0, false, false));
		}
	}

		public string ShipStatMovementProperty
	{
		get
		{
			return string.Format("{0}/{1}", this.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0, false, false), this.GetPropertyValue(SimulationProperties.Ship.MaximumMovement).ToString(0, false, false));
		}
	}

		public string ShipStatCommandPointsProperty
	{
		get
		{
			return this.CommandPoints.ToString();
		}
	}

		/// <summary>
		/// A resurrected ship in a group marked destroyed reports 0 health, so it reads as dead;
		/// otherwise the live property is returned.
		/// </summary>
		public float Health
	{
		get
		{
			if (this.IsResurrected && this.GroupDestroyed)
			{
				return 0f;
			}
			return this.GetPropertyValue(SimulationProperties.Ship.Health);
		}
	}

		public float MaximumHealth
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth);
		}
	}

		public float Shield
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.Shield);
		}
	}

		public float MaximumShield
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.MaximumShield);
		}
	}

		public int CommandPoints
	{
		get
		{
			// Mathf.RoundToInt rounds to the nearest integer, so 2.6 becomes 3; at an exact .5 it
			// picks the even neighbour, so 2.5 becomes 2.
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.CommandPoints));
		}
	}

		public float MilitaryPower
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
		}
	}

		public float RelativeMilitaryPower
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
		}
	}

		/// <summary>
		/// This and the three following powers read per-second damage from the design's Ship, not
		/// from the encounter data, and return 0 with an error when there is no design.
		/// </summary>
		public float KineticPower
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the KineticPower of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);
		}
	}

		public float MissilePower
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the MissilePower of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);
		}
	}

		public float LaserPower
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the LaserPower of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);
		}
	}

		public float BeamPower
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the BeamPower of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);
		}
	}

		public float FighterUnitsCount
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
		}
	}

		public float BomberUnitsCount
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
		}
	}

		/// <summary>
		/// The share of absorption in absorption plus weakness, e.g. 30 and 10 give 0.75. When both
		/// are 0 the float division gives NaN.
		/// </summary>
		public float PlatingAbsorption
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the PlatingAbsorption of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			float absorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
			float weakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
			return absorption / (absorption + weakness);
		}
	}

		public float ShieldAbsorption
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the ShieldAbsorption of a GuiBattleShip with no ShipDesign.");
				return 0f;
			}
			float absorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
			float weakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
			return absorption / (absorption + weakness);
		}
	}

	
	/// <summary>
	/// The camouflaged title is built by GuiShip.GetTitle from the real ship and the camouflaged
	/// design; otherwise the design's localized name is used.
	/// </summary>
	public override string Title
	{
		get
		{
			if (this.ShipDesign == null)
			{
				Gui.LogError("Trying to get the Title of a GuiBattleShip with no ShipDesign.");
				return string.Empty;
			}
			if (this.ShowCamouflage)
			{
				return GuiShip.GetTitle(this.ShipData.Ship, this.CamouflagedShipDesign);
			}
			return this.ShipDesign.LocalizedName;
		}
	}

		public float MaximumLifeforceTransferPerTurn
	{
		get
		{
			return 0f;
		}
	}

		public float LifeforceTransferPerTurn
	{
		get
		{
			return 0f;
		}
	}

		public bool GroupDestroyed { get; set; }

		/// <summary>
		/// Compares the active player's empire with the ship's own empire. The repository service
		/// is fetched on first use and then kept.
		/// </summary>
		public bool IsPlayerOwner
	{
		get
		{
			if (this.playerControllerRepositeryService == null)
			{
				this.playerControllerRepositeryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.AssertNotNull(this.playerControllerRepositeryService);
			}
			return this.playerControllerRepositeryService.ActivePlayerController.Empire == this.ShipData.Ship.Empire;
		}
	}

	
	/// <summary>
	/// With wordWrap, a revision above 1 is appended after a space and nothing is cut, e.g. "Title
	/// 3". Without wordWrap, the title is cut to fit the label, keeping the revision as a suffix
	/// when it is above 1.
	/// </summary>
	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		if (this.ShipDesign == null)
		{
			Gui.LogError("Trying to get the FullTitle of a GuiBattleShip with no ShipDesign.");
			return string.Empty;
		}
		string title = this.Title;
		string arg = title;
		if (wordWrap)
		{
			if (this.ShipDesign.DisplayedRevision > 1U)
			{
				arg = title + " " + this.ShipDesign.DisplayedRevision;
			}
		}
		else if (this.ShipDesign.DisplayedRevision > 1U)
		{
			string suffix = this.ShipDesign.DisplayedRevision.ToString();
			AgeUtils.TruncateStringWithSuffix(title, suffix, label, out arg, '.');
		}
		else
		{
			AgeUtils.TruncateString(title, label, out arg, '.');
		}
		return arg;
	}

	
	public override Texture2D GetImage(StaticString size)
	{
		if (this.ShipDesign == null)
		{
			Gui.LogError("Trying to get the Image of a GuiBattleShip with no ShipDesign.");
			return null;
		}
		if (this.ShowCamouflage)
		{
			return (this.CamouflagedShipDesign != null) ? Gui.GetTexture(this.CamouflagedShipDesign.HullGuiElementName, size, null) : null;
		}
		return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size, null);
	}

	 
	public float GetDPSByType(WeaponType weaponType)
	{
		return UnityEngine.Random.Range(0f, 100f);
	}

	
	/// <summary>
	/// Returns null when the ship data is not an IMedalHolder.
	/// </summary>
	public List<Medal> GetMedals()
	{
		IMedalHolder medalHolder = this.ShipData as IMedalHolder;
		if (medalHolder != null)
		{
			return medalHolder.Medals;
		}
		return null;
	}

	
	/// <summary>
	/// Returns 0 when the data or ship is missing or the ship is disposed, so stats of a removed
	/// ship read as 0 instead of being queried.
	/// </summary>
	public float GetPropertyValue(StaticString propertyName)
	{
		if (this.ShipData != null && this.ShipData.Ship != null && !this.ShipData.Ship.Disposed)
		{
			return this.ShipData.GetPropertyValue(propertyName);
		}
		return 0f;
	}

	
	/// <summary>
	/// Finds a public property by reflection, using the stat name plus "Property", e.g.
	/// "ShipStatHealth" reads ShipStatHealthProperty. Renaming those properties breaks the lookup
	/// by that name.
	/// </summary>
	public string GetStatValue(StaticString statName, bool formatHighAmount = false)
	{
		System.Reflection.PropertyInfo property = base.GetType().GetProperty(statName + "Property");
		object value = property.GetValue(this, null);
		if (value is float && formatHighAmount)
		{
			return Gui.FormatAmount((float)value, true, false, false);
		}
		return (string)value;
	}

	 
	public Dictionary<StaticString, float> GetRangeEfficiencies()
	{
		return GuiShip.ComputeRangeEfficiencies(this.ShipData.Ship);
	}

	 
	/// <summary>
	/// Returns null when the GUID is not in the repository or the entity found is not a ShipDesign.
	/// The repository service is fetched once and kept.
	/// </summary>
	private ShipDesign GetShipDesignFromGUID(GameEntityGUID shipDesignGUID)
	{
		if (this.gameEntityRepositeryService == null)
		{
			this.gameEntityRepositeryService = Services.GetService<IGameEntityRepositoryService>();
			Gui.AssertNotNull(this.gameEntityRepositeryService);
		}
		IGameEntity gameEntity = null;
	   
		if (!this.gameEntityRepositeryService.TryGetValue(shipDesignGUID, out gameEntity))
		{
			return null;
		}
		ShipDesign result = gameEntity as ShipDesign;
	   
		return result;
	}

		private ShipDesign camouflagedDesign;

	
	private IPlayerControllerRepositoryService playerControllerRepositeryService;

	
	private IGameEntityRepositoryService gameEntityRepositeryService;
}
