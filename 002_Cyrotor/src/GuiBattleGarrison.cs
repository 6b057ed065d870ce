/*
 * Wraps one garrison's encounter data for the battle GUI and builds one GuiBattleShip per ship in
 * it. Its totals are sums over those wrappers: command points and maximum health count every ship,
 * while both military power sums skip destroyed ships. GetGuiBattleShips can leave out the hero's
 * ship.
 */
using System.Collections.Generic;

public class GuiBattleGarrison : GuiWrapper
{
	 
	/// <summary>
	/// groupDestroyed and handleCamouflage are passed unchanged to every ship wrapper; the ship
	/// list is built only here, so later changes to ShipsData are not reflected.
	/// </summary>
	public GuiBattleGarrison(IEncounterGarrisonRequestedData garrisonData, bool groupDestroyed, bool handleCamouflage = true) : base(garrisonData.GarrisonLocalizedName)
	{
		this.GarrisonData = garrisonData;
		this.guiBattleShips = new List<GuiBattleShip>();
		foreach (IEncounterShipRequestedData encounterShipRequestedData in this.GarrisonData.ShipsData)
		{
			this.guiBattleShips.Add(new GuiBattleShip(encounterShipRequestedData, groupDestroyed, handleCamouflage));
		}
	}

		public IEncounterGarrisonRequestedData GarrisonData { get; private set; }

		public GameEntityGUID GUID
	{
		get
		{
			return this.GarrisonData.GarrisonGUID;
		}
	}

		public Empire Empire
	{
		get
		{
			// EmpireIndex is used directly as an index into the game's empire list.
			return Gui.Game.Empires[this.GarrisonData.EmpireIndex];
		}
	}

		public Hero AssignedHero
	{
		get
		{
			return this.GarrisonData.Hero;
		}
	}

		/// <summary>
		/// Destroyed ships still count here, unlike in MilitaryPower.
		/// </summary>
		public int CommandPoints
	{
		get
		{
			int total = 0;
			for (int i = 0; i < this.guiBattleShips.Count; i++)
			{
				total += this.guiBattleShips[i].CommandPoints;
			}
			return total;
		}
	}

		/// <summary>
		/// Sums every ship's maximum, destroyed or not.
		/// </summary>
		public float MaximumHealth
	{
		get
		{
			float total = 0f;
			for (int i = 0; i < this.guiBattleShips.Count; i++)
			{
				total += this.guiBattleShips[i].MaximumHealth;
			}
			return total;
		}
	}

		/// <summary>
		/// Destroyed ships add nothing, so a garrison whose ships are all destroyed reports 0.
		/// </summary>
		public float MilitaryPower
	{
		get
		{
			float total = 0f;
			for (int i = 0; i < this.guiBattleShips.Count; i++)
			{
				if (!this.guiBattleShips[i].IsDestroyed)
				{
					total += this.guiBattleShips[i].MilitaryPower;
				}
			}
			return total;
		}
	}

		public float RelativeMilitaryPower
	{
		get
		{
			float total = 0f;
			for (int i = 0; i < this.guiBattleShips.Count; i++)
			{
				if (!this.guiBattleShips[i].IsDestroyed)
				{
					total += this.guiBattleShips[i].RelativeMilitaryPower;
				}
			}
			return total;
		}
	}

		public GameEntityGUID HeroShipGUID
	{
		get
		{
			return this.GarrisonData.HeroShipGUID;
		}
	}

		public bool IsReinforcement
	{
		get
		{
			return this.GarrisonData.Reinforcement;
		}
	}

		public bool IsInvolved
	{
		get
		{
			return this.GarrisonData.FullyInvolvedInEncounter;
		}
	}

		public int Ranking
	{
		get
		{
			return this.GarrisonData.Ranking;
		}
	}

	
	public override string Title
	{
		get
		{
			return this.GarrisonData.GarrisonLocalizedName;
		}
	}

	 
	/// <summary>
	/// By default skips the ship whose GUID equals HeroShipGUID; with includeHero true every ship
	/// is yielded in list order.
	/// </summary>
	public IEnumerable<GuiBattleShip> GetGuiBattleShips(bool includeHero = false)
	{
		for (int i = 0; i < this.guiBattleShips.Count; i++)
		{
			if (includeHero || this.guiBattleShips[i].GUID != this.HeroShipGUID)
			{
				yield return this.guiBattleShips[i];
			}
		}
		yield break;
	}

		private List<GuiBattleShip> guiBattleShips;
}
