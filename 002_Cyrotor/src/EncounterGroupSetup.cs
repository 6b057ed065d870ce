/*
 * Holds one side of an encounter: the contenders' ships that take part, the flotillas of the
 * chosen play they are placed into, and the ships still unassigned, with separate lists for main
 * and reinforcement ships. Contenders are added first, and each one feeds its involved ships into
 * the unassigned lists. SetPlay then builds one flotilla setup per flotilla definition and
 * auto-fills them, and the Reorganize methods return placed ships to the unassigned lists before
 * filling again. Main flotillas are filled by one of three strategies built on
 * ShipDistributionScore, which ranks each ship's range efficiencies and keeps a bitmask of
 * flotillas that refused it. Pack and Unpack write and read the whole state in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class EncounterGroupSetup : IDisposable
{
	/// <summary>
	/// Values are packed as ints by Pack and cast back by Unpack, so reordering them changes the
	/// meaning of packed data. ResetShipDistributionMethod treats Undefined as no preference, and
	/// AutoFillMainFlotillas handles it like Optimal.
	/// </summary>
	public enum ShipsDistributionMethod
	{
		Undefined,
		Balanced,
		BestRanges,
		Optimal
	}

	/// <summary>
	/// Per-ship working record for main-flotilla distribution: the ship's range efficiencies sorted
	/// best first, and a bitmask of flotilla indexes the ship may no longer be offered to. Scores
	/// are built in InitShipDistributionScores and disposed as ships are placed or dropped.
	/// </summary>
	public class ShipDistributionScore : IDisposable
	{
		public struct RangeScore : IComparable<RangeScore>
		{
			public StaticString RangeName;
			public float Score;
			private int sortingExternalParameter;

			public RangeScore(StaticString rangeName, float score, int sortingExternalParameter)
			{
				this.RangeName = rangeName;
				this.Score = score;
				this.sortingExternalParameter = sortingExternalParameter;
			}

			/// <summary>
			/// Orders by Score descending, and equal scores fall back to sortingExternalParameter
			/// ascending. Example: scores 0.5 and 0.9 sort as 0.9 then 0.5.
			/// </summary>
			public int CompareTo(RangeScore other)
			{
				int comparison = other.Score.CompareTo(this.Score);
				if (comparison == 0)
				{
					comparison = this.sortingExternalParameter.CompareTo(other.sortingExternalParameter);
				}
				return comparison;
			}
		}

		private bool disposed;

		public EncounterShipSetup ShipSetup { get; private set; }

		public List<RangeScore> RangeScores { get; private set; }

		/// <summary>
		/// Bit i set means flotilla i is forbidden for this ship; the constructor clears it and
		/// ForbidFlotilla only ever sets bits.
		/// </summary>
		public int ForbiddenFlotillas { get; private set; }

		/// <summary>
		/// Relies on the constructor having sorted RangeScores best first; 0 when the ship has no
		/// range efficiencies, just as BestRangeName is then null.
		/// </summary>
		public float BestRangeScore
		{
			get
			{
				if (this.RangeScores != null && this.RangeScores.Count > 0)
				{
					return this.RangeScores[0].Score;
				}
				return 0f;
			}
		}

		public StaticString BestRangeName
		{
			get
			{
				if (this.RangeScores != null && this.RangeScores.Count > 0)
				{
					return this.RangeScores[0].RangeName;
				}
				return null;
			}
		}

		public ShipDistributionScore(EncounterShipSetup shipSetup)
		{
			this.ShipSetup = shipSetup;
			this.ResetForbiddenFlotillas();
			this.RangeScores = new List<RangeScore>(3);
			// The tie-break key is the 1-based enumeration position, negated for ships with an odd
			// IndexInGarrison. Example: two ranges both at 0.8 get keys 1 and 2 for a ship at
			// index 0, so the first enumerated sorts first, but -1 and -2 for a ship at index 1,
			// so the second sorts first; neighbouring ships thus prefer different tied ranges. A
			// negative odd index yields -1 from %, so it keeps the positive keys.
			int enumerationOrder = 0;
			foreach (KeyValuePair<StaticString, float> rangeEfficiency in this.ShipSetup.RangeEfficiencies)
			{
				enumerationOrder++;
				int tieBreakSign = 1;
				if (this.ShipSetup.IndexInGarrison % 2 == 1)
				{
					tieBreakSign = -1;
				}
				this.RangeScores.Add(new RangeScore(rangeEfficiency.Key, rangeEfficiency.Value, enumerationOrder * tieBreakSign));
			}
			this.RangeScores.Sort();
		}

		/// <summary>
		/// Reads the ship's efficiencies directly rather than RangeScores; a range the ship has no
		/// entry for yields 0.
		/// </summary>
		public float GetRangeScore(StaticString rangeName)
		{
			float value = 0f;
			this.ShipSetup.RangeEfficiencies.TryGetValue(rangeName, out value);
			return value;
		}

		public void ForbidFlotilla(int flotillaIndex)
		{
			// In C# an int shift count is taken modulo 32, so index 32 sets the same bit as index
			// 0.
			this.ForbiddenFlotillas |= 1 << flotillaIndex;
		}

		public void ResetForbiddenFlotillas()
		{
			this.ForbiddenFlotillas = 0;
		}

		/// <summary>
		/// True while at least one of flotillas 0 to flotillaCount-1 is not forbidden. Example:
		/// with 3 flotillas, mask 0b011 leaves flotilla 2 open and gives true, while 0b111 gives
		/// false. A count of 0 gives false.
		/// </summary>
		public bool IsStillValid(int flotillaCount)
		{
			for (int i = 0; i < flotillaCount; i++)
			{
				bool isForbidden = (this.ForbiddenFlotillas & (1 << i)) == 1 << i;
				if (!isForbidden)
				{
					return true;
				}
			}
			return false;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// The flag makes repeat calls do nothing. ShipSetup is nulled, so members that read it,
		/// such as GetRangeScore, must not be used afterwards.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed && disposing)
			{
				this.ShipSetup = null;
				this.RangeScores.Clear();
				this.disposed = true;
			}
		}
	}

	private bool disposed;

	/// <summary>
	/// Work list reused across distribution passes; InitShipDistributionScores clears and refills
	/// it instead of allocating a new one.
	/// </summary>
	private List<ShipDistributionScore> shipDistributionScores;

	/// <summary>
	/// Sum of CommandPoints over the unassigned main list at the last InitShipDistributionScores
	/// call, locked ships included, taken before they are placed. The Optimal method divides by it
	/// to turn a flotilla's command points into a share.
	/// </summary>
	private int shipsOverallCommandPoints;

	/// <summary>
	/// Accumulated in AddContenderSetup from involved non-reinforcement ships; this class only adds
	/// to it, so a ship that later leaves through the involvement event does not lower it.
	/// </summary>
	public float OverallCommandPoints { get; private set; }

	public int AvailableShipsCount { get; private set; }

	public ShipsDistributionMethod CurrentDistributionMethod { get; private set; }

	public EncounterGroupRole GroupRole { get; private set; }

	public List<EncounterContenderSetup> ContenderSetups { get; private set; }

	public EncounterShipListSetup UnassignedShipList { get; private set; }

	public EncounterShipListSetup UnassignedReinforcementShipList { get; private set; }

	public List<EncounterFlotillaSetup> FlotillaSetups { get; private set; }

	public List<EncounterFlotillaSetup> ReinforcementFlotillaSetups { get; private set; }

	public EncounterPlayDefinition PlayDefinition { get; private set; }

	/// <summary>
	/// Initialised from the play's default in SetPlay; callers may set another value, and it is
	/// packed with the rest of the state.
	/// </summary>
	public int ReinforcementSpawnParametersIndex { get; set; }

	/// <summary>
	/// Counts main flotilla setups reporting IsFlotillaValid; 0 when the list is null, as after
	/// Dispose.
	/// </summary>
	public int ValidFlotillasCount
	{
		get
		{
			int validCount = 0;
			if (this.FlotillaSetups != null)
			{
				for (int i = 0; i < this.FlotillaSetups.Count; i++)
				{
					if (this.FlotillaSetups[i].IsFlotillaValid)
					{
						validCount++;
					}
				}
			}
			return validCount;
		}
	}

	public int ValidReinforcementFlotillasCount
	{
		get
		{
			int validCount = 0;
			if (this.ReinforcementFlotillaSetups != null)
			{
				for (int i = 0; i < this.ReinforcementFlotillaSetups.Count; i++)
				{
					if (this.ReinforcementFlotillaSetups[i].IsFlotillaValid)
					{
						validCount++;
					}
				}
			}
			return validCount;
		}
	}

	public bool HasBeenProperlyUnpacked { get; private set; }

	/// <summary>
	/// Starts with the Undefined role; Unpack later sets GroupRole from the stream.
	/// </summary>
	public EncounterGroupSetup()
		: this(EncounterGroupRole.Undefined)
	{
		this.HasBeenProperlyUnpacked = true;
	}

	/// <summary>
	/// Every list starts empty, so callers and Unpack can append without null checks, and the
	/// method stays Optimal until ResetShipDistributionMethod or SetShipDistributionMethod changes
	/// it.
	/// </summary>
	public EncounterGroupSetup(EncounterGroupRole groupRole)
	{
		this.GroupRole = groupRole;
		this.ContenderSetups = new List<EncounterContenderSetup>();
		this.UnassignedShipList = new EncounterShipListSetup();
		this.UnassignedReinforcementShipList = new EncounterShipListSetup();
		this.FlotillaSetups = new List<EncounterFlotillaSetup>();
		this.ReinforcementFlotillaSetups = new List<EncounterFlotillaSetup>();
		this.CurrentDistributionMethod = ShipsDistributionMethod.Optimal;
		this.HasBeenProperlyUnpacked = true;
		this.OverallCommandPoints = 0f;
		this.AvailableShipsCount = 0;
	}

	/// <summary>
	/// Lazily yields hero ships from main flotillas first, then from the unassigned main list;
	/// reinforcement lists are not searched. Counts and indexes are re-read on each step, so
	/// changing the lists during enumeration can skip or repeat ships instead of throwing.
	/// </summary>
	public IEnumerable<EncounterShipSetup> GetHeroShipSetups()
	{
		int flotillaIndex = 0;
		while (flotillaIndex < this.FlotillaSetups.Count)
		{
			EncounterFlotillaSetup flotillaSetup = this.FlotillaSetups[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotillaSetup.ShipSetups.Count)
			{
				EncounterShipSetup encounterShipSetup = flotillaSetup.ShipSetups[shipIndex];
				if (encounterShipSetup.Ship is HeroShip)
				{
					yield return encounterShipSetup;
				}
				shipIndex++;
			}
			flotillaIndex++;
		}
		int unassignedShipIndex = 0;
		while (unassignedShipIndex < this.UnassignedShipList.ShipSetups.Count)
		{
			EncounterShipSetup unassignedShipSetup = this.UnassignedShipList.ShipSetups[unassignedShipIndex];
			if (unassignedShipSetup.Ship is HeroShip)
			{
				yield return unassignedShipSetup;
			}
			unassignedShipIndex++;
		}
	}

	/// <summary>
	/// Linear search by ContenderIndex that returns null when absent; AddContenderSetup uses it to
	/// keep one registered setup per index.
	/// </summary>
	public EncounterContenderSetup GetContenderSetupByContenderIndex(int contenderIndex)
	{
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			if (this.ContenderSetups[i].ContenderIndex == contenderIndex)
			{
				return this.ContenderSetups[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A new contender index registers the passed setup, tags it with this group's role and
	/// subscribes to its involvement event. A known index keeps the registered object and refills
	/// its garrisons from the passed one, which is then neither registered nor subscribed.
	/// </summary>
	public void AddContenderSetup(EncounterContenderSetup contenderSetupToAdd, bool refreshFlotillas = false)
	{
		EncounterContenderSetup contenderSetupByContenderIndex = this.GetContenderSetupByContenderIndex(contenderSetupToAdd.ContenderIndex);
		if (contenderSetupByContenderIndex == null)
		{
			contenderSetupToAdd.AssociatedGroupRole = this.GroupRole;
			contenderSetupToAdd.ShipInvolvedInEncounter += this.EncounterContenderSetup_ShipInvolvedInEncounter;
			this.ContenderSetups.Add(contenderSetupToAdd);
		}
		else if (contenderSetupByContenderIndex.GarrisonSetups != null)
		{
			contenderSetupByContenderIndex.GarrisonSetups.Clear();
			contenderSetupByContenderIndex.PopulateFromOtherSetup(contenderSetupToAdd);
		}
		// Ships are read from the passed setup in both cases. Reinforcement ships go to their own
		// unassigned list and are left out of OverallCommandPoints and AvailableShipsCount. Adding
		// the same involved ships again adds their totals again.
		for (int i = 0; i < contenderSetupToAdd.GarrisonSetups.Count; i++)
		{
			EncounterGarrisonSetup encounterGarrisonSetup = contenderSetupToAdd.GarrisonSetups[i];
			for (int j = 0; j < encounterGarrisonSetup.ShipSetups.Count; j++)
			{
				if (encounterGarrisonSetup.ShipSetups[j].InvolvedInEncounter)
				{
					this.AddUnassignedShip(encounterGarrisonSetup.ShipSetups[j], encounterGarrisonSetup.ShipSetups[j].Reinforcement);
					if (!encounterGarrisonSetup.ShipSetups[j].Reinforcement)
					{
						this.OverallCommandPoints += encounterGarrisonSetup.ShipSetups[j].Ship.CommandPoints;
						this.AvailableShipsCount++;
					}
				}
			}
		}
		// Without refreshFlotillas the new ships stay unassigned until a later reorganize or
		// SetPlay.
		if (refreshFlotillas)
		{
			this.ReorganizeAllFlotillas();
		}
	}

	public void AddUnassignedShip(EncounterShipSetup ship, bool reinforcement)
	{
		if (reinforcement)
		{
			this.UnassignedReinforcementShipList.AddShip(ship);
		}
		else
		{
			this.UnassignedShipList.AddShip(ship);
		}
	}

	public void SetPlay(EncounterPlayDefinition playDefinition, EncounterGroup group)
	{
		// Replacing a play first moves every ship in the old flotillas back to the matching
		// unassigned list and disposes those setups, so ships carry over to the new play.
		if (this.PlayDefinition != null)
		{
			this.DisposeFlotillaSetups(this.FlotillaSetups, false);
			this.DisposeFlotillaSetups(this.ReinforcementFlotillaSetups, true);
		}
		this.PlayDefinition = playDefinition;
		// The null check comes after the old flotillas are gone and PlayDefinition is overwritten,
		// so a null argument throws and leaves the group with no flotillas and no play.
		if (this.PlayDefinition == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The EncounterPlayDefinition is null");
		}
		for (int i = 0; i < this.PlayDefinition.Flotillas.Length; i++)
		{
			EncounterFlotillaDefinition encounterFlotillaDefinition = this.PlayDefinition.Flotillas[i];
			// Each setup records the play, its definition index, whether it is a reinforcement
			// flotilla, and whether its definition met the group's prerequisites at this moment.
			EncounterFlotillaSetup encounterFlotillaSetup = new EncounterFlotillaSetup(this.PlayDefinition, i, false, encounterFlotillaDefinition.IsFlotillaValid(group.PlayPrerequisiteContext, null));
			this.FlotillaSetups.Add(encounterFlotillaSetup);
		}
		// Reinforcement flotillas are optional in a play; the main Flotillas array is read without
		// a null check.
		if (this.PlayDefinition.ReinforcementFlotillas != null)
		{
			for (int j = 0; j < this.PlayDefinition.ReinforcementFlotillas.Length; j++)
			{
				EncounterFlotillaDefinition reinforcementFlotillaDefinition = this.PlayDefinition.ReinforcementFlotillas[j];
				EncounterFlotillaSetup reinforcementFlotillaSetup = new EncounterFlotillaSetup(this.PlayDefinition, j, true, reinforcementFlotillaDefinition.IsFlotillaValid(group.PlayPrerequisiteContext, null));
				this.ReinforcementFlotillaSetups.Add(reinforcementFlotillaSetup);
			}
		}
		this.ReinforcementSpawnParametersIndex = this.PlayDefinition.GetDefaultReinforcementSpawnParametersIndex();
		// Unassigned ships are distributed at once with the current method.
		this.AutoFillAllFlotillas();
	}

	/// <summary>
	/// Main flotillas are refilled before reinforcements; the two steps work on separate ship
	/// lists.
	/// </summary>
	public void ReorganizeAllFlotillas(bool clearShipsPreferredFlotillaIndex = false)
	{
		this.ReorganizeMainFlotillas(this.CurrentDistributionMethod, clearShipsPreferredFlotillaIndex);
		this.ReorganizeReinforcements();
	}

	/// <summary>
	/// Does nothing without a play. clearShipsPreferredFlotillaIndex unlocks every placed ship so
	/// it can move; otherwise locked ships return to their preferred flotilla during
	/// InitShipDistributionScores.
	/// </summary>
	public void ReorganizeMainFlotillas(ShipsDistributionMethod distributionType, bool clearShipsPreferredFlotillaIndex)
	{
		if (this.PlayDefinition == null)
		{
			return;
		}
		this.ClearMainFlotillas(clearShipsPreferredFlotillaIndex);
		this.AutoFillMainFlotillas(distributionType);
	}

	public void ReorganizeReinforcements()
	{
		if (this.PlayDefinition == null)
		{
			return;
		}
		// Each flotilla is emptied only after its ships are copied back, so the inner loop reads a
		// stable list; then all reinforcement ships are placed anew.
		for (int i = 0; i < this.ReinforcementFlotillaSetups.Count; i++)
		{
			for (int j = 0; j < this.ReinforcementFlotillaSetups[i].ShipSetups.Count; j++)
			{
				this.AddUnassignedShip(this.ReinforcementFlotillaSetups[i].ShipSetups[j], true);
			}
			this.ReinforcementFlotillaSetups[i].Clear();
		}
		this.AutoFillReinforcementFlotillas();
	}

	/// <summary>
	/// False when the list is null, as after Dispose, or when no reinforcement flotilla reports
	/// valid.
	/// </summary>
	public bool HasValidReinforcementFlotillas()
	{
		if (this.ReinforcementFlotillaSetups == null)
		{
			return false;
		}
		for (int i = 0; i < this.ReinforcementFlotillaSetups.Count; i++)
		{
			if (this.ReinforcementFlotillaSetups[i].IsFlotillaValid)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does not read the group's state. Status tags come from comparing the two plays, and each
	/// modifier registered for that status contributes its descriptors, yielded lazily in order; a
	/// null own play yields nothing.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetEstimatedModifiersFromEnemyPlay(EncounterPlayDefinition myPlay, EncounterPlayDefinition enemyPlay)
	{
		if (myPlay == null)
		{
			yield break;
		}
		EncounterPlayStatusTags estimatedStatus = myPlay.ResolveStatusTags(enemyPlay);
		foreach (EncounterPlayStatusModifierDefinition playModifier in myPlay.GetModifiersByStatus(estimatedStatus))
		{
			foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
			{
				yield return descriptor;
			}
		}
	}

	/// <summary>
	/// Reorganizes at once but keeps ship locks, since ReorganizeAllFlotillas is called with its
	/// default of false.
	/// </summary>
	public void SetShipDistributionMethod(ShipsDistributionMethod method)
	{
		this.CurrentDistributionMethod = method;
		this.ReorganizeAllFlotillas();
	}

	/// <summary>
	/// Chooses the method without reorganizing: a single main garrison's own preference wins, then
	/// the leader empire's last choice, then the current value, and Undefined finally becomes
	/// Balanced.
	/// </summary>
	public void ResetShipDistributionMethod(Empire leaderEmpire)
	{
		EncounterGarrisonSetup encounterGarrisonSetup = null;
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = this.ContenderSetups[i];
			for (int j = 0; j < encounterContenderSetup.GarrisonSetups.Count; j++)
			{
				EncounterGarrisonSetup contenderGarrisonSetup = encounterContenderSetup.GarrisonSetups[j];
				// A second main garrison in the same contender cancels the candidate and stops
				// that contender's scan; the outer loop goes on, so a main garrison in a later
				// contender can become the candidate again.
				if (!contenderGarrisonSetup.Reinforcement)
				{
					if (encounterGarrisonSetup != null)
					{
						encounterGarrisonSetup = null;
						break;
					}
					encounterGarrisonSetup = contenderGarrisonSetup;
				}
			}
		}
		if (encounterGarrisonSetup != null && encounterGarrisonSetup.Garrison.PreferredEncounterShipsDistributionMethod != ShipsDistributionMethod.Undefined)
		{
			this.CurrentDistributionMethod = encounterGarrisonSetup.Garrison.PreferredEncounterShipsDistributionMethod;
		}
		else
		{
			// leaderEmpire is only dereferenced on this path, when no single garrison supplies a
			// preference.
			DepartmentOfDefense departmentOfDefense = leaderEmpire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null && departmentOfDefense.LastSelectedEncounterShipDistributionMethod != ShipsDistributionMethod.Undefined)
			{
				this.CurrentDistributionMethod = departmentOfDefense.LastSelectedEncounterShipDistributionMethod;
			}
		}
		if (this.CurrentDistributionMethod == ShipsDistributionMethod.Undefined)
		{
			this.CurrentDistributionMethod = ShipsDistributionMethod.Balanced;
		}
	}

	/// <summary>
	/// Lazily yields every ship placed in a main flotilla, in flotilla then slot order; unassigned
	/// and reinforcement ships are left out.
	/// </summary>
	public IEnumerable<IEncounterShipRequestedData> GetShipsData()
	{
		int flotillaIndex = 0;
		while (flotillaIndex < this.FlotillaSetups.Count)
		{
			EncounterFlotillaSetup flotilla = this.FlotillaSetups[flotillaIndex];
			int shipIndex = 0;
			while (shipIndex < flotilla.ShipSetups.Count)
			{
				yield return flotilla.ShipSetups[shipIndex];
				shipIndex++;
			}
			flotillaIndex++;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Field order must match Unpack exactly: role, play name, contenders, unassigned main list,
	/// main flotillas, unassigned reinforcement list, reinforcement flotillas, spawn index, method.
	/// Each list of setups is preceded by its count. A missing play is written as an empty name,
	/// which Unpack records as a failed unpack.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write((int)this.GroupRole);
		if (this.PlayDefinition != null)
		{
			writer.Write(this.PlayDefinition.Name.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		writer.Write(this.ContenderSetups.Count);
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			this.ContenderSetups[i].Pack(writer);
		}
		this.UnassignedShipList.Pack(writer);
		writer.Write(this.FlotillaSetups.Count);
		for (int j = 0; j < this.FlotillaSetups.Count; j++)
		{
			this.FlotillaSetups[j].Pack(writer);
		}
		this.UnassignedReinforcementShipList.Pack(writer);
		writer.Write(this.ReinforcementFlotillaSetups.Count);
		for (int k = 0; k < this.ReinforcementFlotillaSetups.Count; k++)
		{
			this.ReinforcementFlotillaSetups[k].Pack(writer);
		}
		writer.Write(this.ReinforcementSpawnParametersIndex);
		writer.Write((int)this.CurrentDistributionMethod);
	}

	/// <summary>
	/// Reads the fields in the order Pack writes them. Problems are recorded in
	/// HasBeenProperlyUnpacked rather than thrown, and reading goes on so the stream stays aligned
	/// for whatever follows.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.HasBeenProperlyUnpacked = true;
		this.GroupRole = (EncounterGroupRole)reader.ReadInt32();
		string text = reader.ReadString();
		EncounterPlayDefinition encounterPlayDefinition = null;
		if (string.IsNullOrEmpty(text))
		{
			this.HasBeenProperlyUnpacked = false;
			Encounter.LogWarning("The EncounterPlayDefinition's name is empty");
		}
		else
		{
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			if (database == null)
			{
				this.HasBeenProperlyUnpacked = false;
				Encounter.LogWarning("The EncounterPlayDefinition's database cannot be found");
			}
			else if (!database.TryGetValue((StaticString)text, out encounterPlayDefinition))
			{
				this.HasBeenProperlyUnpacked = false;
				Encounter.LogWarning("The EncounterPlayDefinition '{0}' cannot be found", new object[1]
				{
					text
				});
			}
		}
		// A play that was not found leaves PlayDefinition null, which makes the Reorganize methods
		// do nothing.
		this.PlayDefinition = encounterPlayDefinition;
		int count = reader.ReadInt32();
		// Lists are created only when null; on an instance from either constructor they already
		// exist, so unpacked entries are appended after any already present.
		if (this.ContenderSetups == null)
		{
			this.ContenderSetups = new List<EncounterContenderSetup>(count);
		}
		for (int i = 0; i < count; i++)
		{
			// Unpacked contenders do not go through AddContenderSetup, so they are not subscribed
			// to the involvement event and do not change the totals.
			EncounterContenderSetup encounterContenderSetup = new EncounterContenderSetup();
			// The non-short-circuit & still calls Unpack after an earlier failure, which keeps the
			// reader in step; a single false result keeps the flag false.
			this.HasBeenProperlyUnpacked = (this.HasBeenProperlyUnpacked & encounterContenderSetup.Unpack(reader));
			this.ContenderSetups.Add(encounterContenderSetup);
		}
		if (this.UnassignedShipList == null)
		{
			this.UnassignedShipList = new EncounterShipListSetup();
		}
		this.HasBeenProperlyUnpacked = (this.HasBeenProperlyUnpacked & this.UnassignedShipList.Unpack(reader));
		count = reader.ReadInt32();
		if (this.FlotillaSetups == null)
		{
			this.FlotillaSetups = new List<EncounterFlotillaSetup>(count);
		}
		for (int j = 0; j < count; j++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = new EncounterFlotillaSetup();
			this.HasBeenProperlyUnpacked = (this.HasBeenProperlyUnpacked & encounterFlotillaSetup.Unpack(reader));
			this.FlotillaSetups.Add(encounterFlotillaSetup);
		}
		if (this.UnassignedReinforcementShipList == null)
		{
			this.UnassignedReinforcementShipList = new EncounterShipListSetup();
		}
		this.HasBeenProperlyUnpacked = (this.HasBeenProperlyUnpacked & this.UnassignedReinforcementShipList.Unpack(reader));
		count = reader.ReadInt32();
		if (this.ReinforcementFlotillaSetups == null)
		{
			this.ReinforcementFlotillaSetups = new List<EncounterFlotillaSetup>(count);
		}
		for (int k = 0; k < count; k++)
		{
			EncounterFlotillaSetup reinforcementFlotillaSetup = new EncounterFlotillaSetup();
			this.HasBeenProperlyUnpacked = (this.HasBeenProperlyUnpacked & reinforcementFlotillaSetup.Unpack(reader));
			this.ReinforcementFlotillaSetups.Add(reinforcementFlotillaSetup);
		}
		this.ReinforcementSpawnParametersIndex = reader.ReadInt32();
		// Ints are cast to enums without range checks.
		this.CurrentDistributionMethod = (ShipsDistributionMethod)reader.ReadInt32();
	}

	private void AutoFillAllFlotillas()
	{
		this.AutoFillMainFlotillas(this.CurrentDistributionMethod);
		this.AutoFillReinforcementFlotillas();
	}

	/// <summary>
	/// Scores are rebuilt first, which also places locked ships. Any method other than Balanced or
	/// BestRanges, Undefined included, runs Optimal.
	/// </summary>
	private void AutoFillMainFlotillas(ShipsDistributionMethod distributionType)
	{
		if (this.FlotillaSetups.Count == 0)
		{
			return;
		}
		this.InitShipDistributionScores(ref this.shipDistributionScores);
		if (distributionType == ShipsDistributionMethod.Balanced)
		{
			this.ComputeShipDistributionBalanced(ref this.shipDistributionScores, true);
		}
		else if (distributionType == ShipsDistributionMethod.BestRanges)
		{
			this.ComputeShipDistributionBestRanges(ref this.shipDistributionScores);
		}
		else
		{
			this.ComputeShipDistributionOptimal(ref this.shipDistributionScores);
		}
		// One flotilla that is not set up validly is enough to run FixUnderfilledFlotillas once
		// over all of them.
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			if (!this.FlotillaSetups[i].IsSetupValid)
			{
				this.FixUnderfilledFlotillas();
				break;
			}
		}
	}

	private void AutoFillReinforcementFlotillas()
	{
		List<EncounterShipSetup> shipSetups = this.UnassignedReinforcementShipList.ShipSetups;
		// Sorts by Ranking descending, ties by IndexInGarrison descending, and the loop below runs
		// from the end, so ships are offered in ascending Ranking and then ascending
		// IndexInGarrison order.
		shipSetups.Sort(delegate(EncounterShipSetup left, EncounterShipSetup right)
		{
			int comparison = right.Ranking.CompareTo(left.Ranking);
			if (comparison == 0)
			{
				comparison = right.IndexInGarrison.CompareTo(left.IndexInGarrison);
			}
			return comparison;
		});
		// Walking backwards lets RemoveAt drop a placed ship without shifting ships not yet
		// visited. Each ship goes to the first valid reinforcement flotilla that accepts it, and
		// refused ships stay unassigned.
		for (int shipIndex = shipSetups.Count - 1; shipIndex >= 0; shipIndex--)
		{
			EncounterShipSetup encounterShipSetup = shipSetups[shipIndex];
			for (int i = 0; i < this.ReinforcementFlotillaSetups.Count; i++)
			{
				if (!this.ReinforcementFlotillaSetups[i].IsFlotillaValid)
				{
					continue;
				}
				if (this.ReinforcementFlotillaSetups[i].AddShip(encounterShipSetup))
				{
					shipSetups.RemoveAt(shipIndex);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ships are copied back before Clear so the inner loop reads the full list. Unlocking is
	/// optional; otherwise locked ships go back to their preferred flotilla in
	/// InitShipDistributionScores.
	/// </summary>
	private void ClearMainFlotillas(bool clearShipsPreferredFlotillaIndex)
	{
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			for (int j = 0; j < this.FlotillaSetups[i].ShipSetups.Count; j++)
			{
				if (clearShipsPreferredFlotillaIndex)
				{
					this.FlotillaSetups[i].ShipSetups[j].LockedInFlotilla = false;
				}
				this.AddUnassignedShip(this.FlotillaSetups[i].ShipSetups[j], false);
			}
			this.FlotillaSetups[i].Clear();
		}
	}

	/// <summary>
	/// ref lets a null list be created and handed back to the caller's field. The command point
	/// total is summed before the lock check, so locked ships count toward it.
	/// </summary>
	private void InitShipDistributionScores(ref List<ShipDistributionScore> shipScores)
	{
		if (shipScores == null)
		{
			shipScores = new List<ShipDistributionScore>(this.UnassignedShipList.ShipSetups.Count);
		}
		else
		{
			shipScores.Clear();
		}
		this.shipsOverallCommandPoints = 0;
		for (int i = 0; i < this.UnassignedShipList.ShipSetups.Count; i++)
		{
			this.shipsOverallCommandPoints += this.UnassignedShipList.ShipSetups[i].Ship.CommandPoints;
			// A locked ship whose preferred index is in range and whose flotilla accepts it is
			// placed now and gets no score; i-- revisits the slot that RemoveAt shifted into. A
			// refused or out-of-range index falls through, and the ship is scored like any other.
			if (this.UnassignedShipList.ShipSetups[i].LockedInFlotilla)
			{
				int preferredFlotillaIndex = this.UnassignedShipList.ShipSetups[i].PreferredFlotillaIndex;
				if (0 <= preferredFlotillaIndex && preferredFlotillaIndex < this.FlotillaSetups.Count && this.FlotillaSetups[preferredFlotillaIndex].AddShip(this.UnassignedShipList.ShipSetups[i]))
				{
					this.UnassignedShipList.ShipSetups.RemoveAt(i);
					i--;
					continue;
				}
			}
			ShipDistributionScore shipDistributionScore = new ShipDistributionScore(this.UnassignedShipList.ShipSetups[i]);
			this.InitShipDistributionScoreForbiddenFlotillas(shipDistributionScore);
			shipScores.Add(shipDistributionScore);
		}
	}

	/// <summary>
	/// Flotillas whose setup reports not valid are forbidden from the start, by list index.
	/// </summary>
	private void InitShipDistributionScoreForbiddenFlotillas(ShipDistributionScore shipDistributionScore)
	{
		shipDistributionScore.ResetForbiddenFlotillas();
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			if (!this.FlotillaSetups[i].IsFlotillaValid)
			{
				shipDistributionScore.ForbidFlotilla(i);
			}
		}
	}

	/// <summary>
	/// Keeps existing scores and only recomputes their forbidden masks, creating the scores if the
	/// list is null.
	/// </summary>
	private void ResetShipDistributionScores(ref List<ShipDistributionScore> shipScores)
	{
		if (shipScores == null)
		{
			this.InitShipDistributionScores(ref shipScores);
		}
		for (int i = 0; i < shipScores.Count; i++)
		{
			this.InitShipDistributionScoreForbiddenFlotillas(shipScores[i]);
		}
	}

	/// <summary>
	/// Called at the end of distribution passes so minimums set by the Optimal method do not
	/// outlive it.
	/// </summary>
	private void ResetFlotillasCommandPointsMin()
	{
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			this.FlotillaSetups[i].ResetCommandPointsMin();
		}
	}

	private void ComputeShipDistributionBestRanges(ref List<ShipDistributionScore> shipDistributionScores)
	{
		this.ResetShipDistributionScores(ref shipDistributionScores);
		// Ships with the highest best-range score are placed first; equal scores fall back to
		// ShipGUID ascending for a stable order.
		shipDistributionScores.Sort(delegate(ShipDistributionScore left, ShipDistributionScore right)
		{
			int comparison = right.BestRangeScore.CompareTo(left.BestRangeScore);
			if (comparison == 0)
			{
				comparison = left.ShipSetup.ShipGUID.CompareTo(right.ShipSetup.ShipGUID);
			}
			return comparison;
		});
		// The increment i--, i++ leaves i at 0 and each iteration removes the head, so ships are
		// taken from the front until the list is empty. Each ship tries its ranges best first and
		// uses the first range with an accepting flotilla; a ship that fits nowhere stays
		// unassigned but loses its score.
		for (int i = 0; i < shipDistributionScores.Count; i--, i++)
		{
			ShipDistributionScore shipDistributionScore = shipDistributionScores[i];
			EncounterFlotillaSetup encounterFlotillaSetup = null;
			for (int j = 0; j < shipDistributionScore.RangeScores.Count; j++)
			{
				encounterFlotillaSetup = this.GetBestFlotillaForShipWithRange(shipDistributionScore.RangeScores[j].RangeName, shipDistributionScore.ShipSetup);
				if (encounterFlotillaSetup != null)
				{
					break;
				}
			}
			if (encounterFlotillaSetup != null && encounterFlotillaSetup.AddShip(shipDistributionScore.ShipSetup))
			{
				this.UnassignedShipList.ShipSetups.Remove(shipDistributionScores[i].ShipSetup);
			}
			shipDistributionScores[i].Dispose();
			shipDistributionScores.RemoveAt(i);
		}
		this.ResetFlotillasCommandPointsMin();
	}

	/// <summary>
	/// Rounds repeat while any score remains. In each round every flotilla in turn takes at most
	/// one ship: the first one it accepts is placed, and every ship it refused before that is
	/// forbidden from it for good.
	/// </summary>
	private void ComputeShipDistributionBalanced(ref List<ShipDistributionScore> shipDistributionScores, bool resetFlotillaCommandPointsMin = true)
	{
		this.ResetShipDistributionScores(ref shipDistributionScores);
		while (shipDistributionScores.Count > 0)
		{
			for (int i = 0; i < this.FlotillaSetups.Count; i++)
			{
				// With an optimal range, ships are sorted by efficiency at that range, ties by
				// ShipGUID; a flotilla without one keeps the order left by the previous sort.
				if (this.FlotillaSetups[i].FlotillaDefinition.OptimalRangeName != null)
				{
					shipDistributionScores.Sort(delegate(ShipDistributionScore left, ShipDistributionScore right)
					{
						int comparison = right.GetRangeScore(this.FlotillaSetups[i].FlotillaDefinition.OptimalRangeName).CompareTo(left.GetRangeScore(this.FlotillaSetups[i].FlotillaDefinition.OptimalRangeName));
						if (comparison == 0)
						{
							comparison = left.ShipSetup.ShipGUID.CompareTo(right.ShipSetup.ShipGUID);
						}
						return comparison;
					});
				}
				for (int j = 0; j < shipDistributionScores.Count; j++)
				{
					if (this.FlotillaSetups[i].AddShip(shipDistributionScores[j].ShipSetup))
					{
						this.UnassignedShipList.ShipSetups.Remove(shipDistributionScores[j].ShipSetup);
						shipDistributionScores[j].Dispose();
						shipDistributionScores.RemoveAt(j);
						break;
					}
					shipDistributionScores[j].ForbidFlotilla(i);
				}
			}
			// Ships forbidden by every flotilla are dropped and stay unassigned. This ends the
			// loop: a round with no placement forbids every ship from every flotilla, so all are
			// dropped.
			for (int k = 0; k < shipDistributionScores.Count; k++)
			{
				if (!shipDistributionScores[k].IsStillValid(this.FlotillaSetups.Count))
				{
					shipDistributionScores[k].Dispose();
					shipDistributionScores.RemoveAt(k);
					k--;
				}
			}
		}
		if (resetFlotillaCommandPointsMin)
		{
			this.ResetFlotillasCommandPointsMin();
		}
	}

	/// <summary>
	/// Runs BestRanges first only to learn how many command points each flotilla draws under it,
	/// then redistributes with Balanced against per-flotilla minimums. With zero unassigned command
	/// points the BestRanges result is kept.
	/// </summary>
	private void ComputeShipDistributionOptimal(ref List<ShipDistributionScore> shipDistributionScores)
	{
		this.ComputeShipDistributionBestRanges(ref shipDistributionScores);
		if (this.shipsOverallCommandPoints != 0)
		{
			for (int i = 0; i < this.FlotillaSetups.Count; i++)
			{
				float share = this.FlotillaSetups[i].CommandPoints / (float)this.shipsOverallCommandPoints;
				// The minimum lies halfway between the flotilla's BestRanges share and one third.
				// Example: 3 of 12 points gives a share of 0.25 and a minimum share of about
				// 0.2917, and 0.2917 * 12 = 3.5 truncates to 3.
				float minimumShare = (share + 0.333333343f) / 2f;
				int commandPointsMin = (int)(minimumShare * this.shipsOverallCommandPoints);
				this.FlotillaSetups[i].CommandPointsMin = commandPointsMin;
			}
			// BestRanges emptied the score list, so flotillas are cleared, locks kept, and scores
			// rebuilt before the balanced pass, which leaves the minimums in place until the reset
			// after it.
			this.ClearMainFlotillas(false);
			this.InitShipDistributionScores(ref this.shipDistributionScores);
			this.ComputeShipDistributionBalanced(ref shipDistributionScores, false);
			this.ResetFlotillasCommandPointsMin();
		}
	}

	/// <summary>
	/// For each flotilla in order, while it is not set up validly, moves in the ship from another
	/// flotilla with the highest efficiency at this flotilla's optimal range, if the source allows
	/// removal and this flotilla allows adding. Ships locked into the flotilla they sit in are
	/// never taken. Starting at -1 lets a ship with efficiency 0, or no entry for the range, still
	/// qualify; strict &gt; keeps the first found on ties. Stops when no candidate remains, even if
	/// the flotilla is still not valid.
	/// </summary>
	private void FixUnderfilledFlotillas()
	{
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			EncounterFlotillaSetup encounterFlotillaSetup = this.FlotillaSetups[i];
			while (!encounterFlotillaSetup.IsSetupValid)
			{
				EncounterShipSetup encounterShipSetup = null;
				float bestEfficiency = -1f;
				EncounterFlotillaSetup sourceFlotillaSetup = null;
				for (int j = 0; j < this.FlotillaSetups.Count; j++)
				{
					if (j != i)
					{
						EncounterFlotillaSetup otherFlotillaSetup = this.FlotillaSetups[j];
						for (int k = 0; k < otherFlotillaSetup.ShipSetups.Count; k++)
						{
							EncounterShipSetup candidateShipSetup = otherFlotillaSetup.ShipSetups[k];
							if (!candidateShipSetup.LockedInFlotilla || candidateShipSetup.PreferredFlotillaIndex != j)
							{
								float value = 0f;
								candidateShipSetup.RangeEfficiencies.TryGetValue(encounterFlotillaSetup.FlotillaDefinition.OptimalRangeName, out value);
								if (value > bestEfficiency && otherFlotillaSetup.CanRemoveShip(candidateShipSetup) && encounterFlotillaSetup.CanAddShip(candidateShipSetup))
								{
									bestEfficiency = value;
									encounterShipSetup = candidateShipSetup;
									sourceFlotillaSetup = otherFlotillaSetup;
								}
							}
						}
					}
				}
				if (encounterShipSetup != null)
				{
					sourceFlotillaSetup.RemoveShip(encounterShipSetup);
					encounterFlotillaSetup.AddShip(encounterShipSetup);
					continue;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Among flotillas whose optimal range equals rangeName and that accept the ship, picks the one
	/// with the fewest command points; strict &lt; keeps the earliest on ties. Null when none
	/// qualifies.
	/// </summary>
	private EncounterFlotillaSetup GetBestFlotillaForShipWithRange(StaticString rangeName, EncounterShipSetup ship)
	{
		EncounterFlotillaSetup result = null;
		int lowestCommandPoints = int.MaxValue;
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			if (!(this.FlotillaSetups[i].FlotillaDefinition.OptimalRangeName != rangeName) && this.FlotillaSetups[i].CanAddShip(ship) && this.FlotillaSetups[i].CommandPoints < lowestCommandPoints)
			{
				result = this.FlotillaSetups[i];
				lowestCommandPoints = this.FlotillaSetups[i].CommandPoints;
			}
		}
		return result;
	}

	/// <summary>
	/// Main flotillas are searched before reinforcement ones; null when neither holds the
	/// definition.
	/// </summary>
	private EncounterFlotillaSetup GetFlotillaSetupFromDefinition(EncounterFlotillaDefinition flotillaDefinition)
	{
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			if (this.FlotillaSetups[i].FlotillaDefinition == flotillaDefinition)
			{
				return this.FlotillaSetups[i];
			}
		}
		for (int j = 0; j < this.ReinforcementFlotillaSetups.Count; j++)
		{
			if (this.ReinforcementFlotillaSetups[j].FlotillaDefinition == flotillaDefinition)
			{
				return this.ReinforcementFlotillaSetups[j];
			}
		}
		return null;
	}

	/// <summary>
	/// Searches the unassigned main list, then main flotillas, then the unassigned reinforcement
	/// list, then reinforcement flotillas, stopping at the first removal. Totals are not changed
	/// and flotillas are not refilled.
	/// </summary>
	private void RemoveInvolvedShip(EncounterShipSetup ship)
	{
		bool removed = false;
		if (!this.UnassignedShipList.RemoveShip(ship))
		{
			for (int i = 0; i < this.FlotillaSetups.Count; i++)
			{
				if (this.FlotillaSetups[i].RemoveShip(ship))
				{
					removed = true;
					break;
				}
			}
		}
		else
		{
			removed = true;
		}
		if (!removed && !this.UnassignedReinforcementShipList.RemoveShip(ship))
		{
			for (int j = 0; j < this.ReinforcementFlotillaSetups.Count; j++)
			{
				if (this.ReinforcementFlotillaSetups[j].RemoveShip(ship))
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ships return to the list chosen by reinforcement before each setup is cleared and disposed,
	/// and the list ends empty, ready for SetPlay to refill.
	/// </summary>
	private void DisposeFlotillaSetups(List<EncounterFlotillaSetup> flotillas, bool reinforcement)
	{
		for (int i = 0; i < flotillas.Count; i++)
		{
			for (int j = 0; j < flotillas[i].ShipSetups.Count; j++)
			{
				this.AddUnassignedShip(flotillas[i].ShipSetups[j], reinforcement);
			}
			flotillas[i].Clear();
			flotillas[i].Dispose();
		}
		flotillas.Clear();
	}

	/// <summary>
	/// Handlers are detached before each contender is disposed, so a disposed group no longer
	/// reacts to involvement changes. Every list is nulled, which null-checked members such as
	/// ValidFlotillasCount tolerate; the flag makes a second call do nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!this.disposed && disposing)
		{
			if (this.ContenderSetups != null)
			{
				for (int i = 0; i < this.ContenderSetups.Count; i++)
				{
					this.ContenderSetups[i].ShipInvolvedInEncounter -= this.EncounterContenderSetup_ShipInvolvedInEncounter;
					this.ContenderSetups[i].Dispose();
				}
				this.ContenderSetups.Clear();
				this.ContenderSetups = null;
			}
			if (this.UnassignedShipList != null)
			{
				this.UnassignedShipList.Dispose();
				this.UnassignedShipList = null;
			}
			if (this.FlotillaSetups != null)
			{
				for (int j = 0; j < this.FlotillaSetups.Count; j++)
				{
					this.FlotillaSetups[j].Dispose();
				}
				this.FlotillaSetups.Clear();
				this.FlotillaSetups = null;
			}
			if (this.UnassignedReinforcementShipList != null)
			{
				this.UnassignedReinforcementShipList.Dispose();
				this.UnassignedReinforcementShipList = null;
			}
			if (this.ReinforcementFlotillaSetups != null)
			{
				for (int k = 0; k < this.ReinforcementFlotillaSetups.Count; k++)
				{
					this.ReinforcementFlotillaSetups[k].Dispose();
				}
				this.ReinforcementFlotillaSetups.Clear();
				this.ReinforcementFlotillaSetups = null;
			}
			this.disposed = true;
		}
	}

	/// <summary>
	/// Keeps the ship lists in step with a contender's involvement changes; flotillas are not
	/// refilled, and OverallCommandPoints and AvailableShipsCount do not change.
	/// </summary>
	private void EncounterContenderSetup_ShipInvolvedInEncounter(object sender, EncounterShipInvolvedInEncounterEventArgs args)
	{
		if (args.InvolvedInEncounter)
		{
			this.AddUnassignedShip(args.Ship, args.Reinforcement);
		}
		else
		{
			this.RemoveInvolvedShip(args.Ship);
		}
	}
}
