/*
 * Tracks one contender's share of an encounter setup: its garrison setups, its group role and the
 * GUID of its main garrison. A request to involve or release ships passes a role check, then a
 * cost check through AttackFleetAction, then the ship setup's own InvolveInEncounter call. Each
 * change that is accepted is reported through the ShipInvolvedInEncounter event. Setups can be
 * merged from another instance, reranked among reinforcements, and written to or read from a
 * binary stream in one fixed field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;


	public class EncounterContenderSetup : IDisposable
	{
		private bool disposed;

		public event EventHandler<EncounterShipInvolvedInEncounterEventArgs> ShipInvolvedInEncounter;



		public EncounterContenderSetup()
		{
			this.ContenderIndex = -1;
			this.GarrisonSetups = new List<EncounterGarrisonSetup>();
		}

		/// <summary>
		/// Chains through the two-argument constructor with EncounterGroupRole.Undefined, so such a
		/// contender cannot involve ships until AssociatedGroupRole is set to Attacker or Defender.
		/// </summary>
		public EncounterContenderSetup(int contenderIndex)
			: this(contenderIndex, EncounterGroupRole.Undefined)
		{
			this.ContenderIndex = contenderIndex;
		}

		public EncounterContenderSetup(int contenderIndex, EncounterGroupRole associatedGroupRole)
			: this()
		{
			this.ContenderIndex = contenderIndex;
			this.AssociatedGroupRole = associatedGroupRole;
		}



		public int ContenderIndex
		{
			get;
			private set;
		}

		public EncounterGroupRole AssociatedGroupRole
		{
			get;
			set;
		}

		public List<EncounterGarrisonSetup> GarrisonSetups
		{
			get;
			private set;
		}

		public GameEntityGUID MainGarrisonGUID
		{
			get;
			set;
		}

		public bool IsEmpty
		{
			get
			{
				return this.GarrisonSetups.Count == 0;
			}
		}



		/// <summary>
		/// Sends the same involve or release request to every ship of the garrison setup; each ship
		/// still faces its own cost check, so some ships may change while others are skipped.
		/// </summary>
		public void InvolveGarrisonInEncounter(Encounter encounter, EncounterGarrisonSetup encounterGarrisonSetup, bool involveInEncounter)
		{
			if (!this.CanInvolveShips())
			{
				return;
			}

			for (int i = 0; i < encounterGarrisonSetup.ShipSetups.Count; i++)
			{
				this.InvolveShipInEncounter(encounter, encounterGarrisonSetup, encounterGarrisonSetup.ShipSetups[i], involveInEncounter);
			}
		}

		/// <summary>
		/// Finds this contender's garrison setup by the GUID of the ship's garrison; if that
		/// garrison is not part of this contender, the call does nothing.
		/// </summary>
		public void InvolveShipInEncounter(Encounter encounter, EncounterShipSetup ship, bool involveInEncounter)
		{
			if (!this.CanInvolveShips())
			{
				return;
			}

			EncounterGarrisonSetup garrisonSetupByGUID = this.GetGarrisonSetupByGUID(ship.Ship.Garrison.GUID);
			if (garrisonSetupByGUID == null)
			{
				return;
			}

			this.InvolveShipInEncounter(encounter, garrisonSetupByGUID, ship, involveInEncounter);
		}

		public bool CanInvolveShips()
		{
			return this.AssociatedGroupRole == EncounterGroupRole.Attacker || this.AssociatedGroupRole == EncounterGroupRole.Defender;
		}

		public bool CanShipPayEncounterCost(Encounter encounter, Ship ship)
		{
			if (this.AssociatedGroupRole == EncounterGroupRole.Attacker)
			{
				return AttackFleetAction.CheckAttackingShipCost(ship, encounter);
			}
			else if (this.AssociatedGroupRole == EncounterGroupRole.Defender)
			{
				return AttackFleetAction.CheckDefendingShipCost(ship);
			}

			return true;
		}

		/// <summary>
		/// Walking the other list backward lets RemoveAt(i) drop merged entries without shifting
		/// the ones not yet visited. A garrison missing here is added by reference and also stays
		/// in otherSetup's list. A garrison already present has its content merged, and then the
		/// other copy is disposed and removed. The main garrison GUID is always taken from
		/// otherSetup.
		/// </summary>
		public void PopulateFromOtherSetup(EncounterContenderSetup otherSetup)
		{
			for (int i = otherSetup.GarrisonSetups.Count - 1; i >= 0; i--)
			{
				EncounterGarrisonSetup encounterGarrisonSetup = otherSetup.GarrisonSetups[i];
				EncounterGarrisonSetup garrisonSetupByGUID = this.GetGarrisonSetupByGUID(encounterGarrisonSetup.GarrisonGUID);
				if (garrisonSetupByGUID == null)
				{
					this.GarrisonSetups.Add(encounterGarrisonSetup);
				}
				else
				{
					garrisonSetupByGUID.PopulateFromOtherSetup(encounterGarrisonSetup);
					encounterGarrisonSetup.Dispose();
					otherSetup.GarrisonSetups.RemoveAt(i);
				}
			}

			this.MainGarrisonGUID = otherSetup.MainGarrisonGUID;
		}

		/// <summary>
		/// Shifts the reinforcement setups between the old and new rank by one so that ranks stay
		/// contiguous. Example, rank 3 to 1: the setup at 2 becomes 3, the one at 1 becomes 2, then
		/// this setup takes 1. Example, rank 1 to 3: 2 becomes 1, 3 becomes 2, then this setup
		/// takes 3. Ranks with no reinforcement setup are skipped.
		/// </summary>
		public void SetGarrisonSetupRanking(EncounterGarrisonSetup garrisonSetup, int newRanking)
		{
			if (garrisonSetup.Ranking == newRanking)
			{
				return;
			}

			if (garrisonSetup.Ranking > newRanking)
			{
				for (int i = garrisonSetup.Ranking; i > newRanking; i--)
				{
					EncounterGarrisonSetup reinforcementGarrisonSetupByRanking = this.GetReinforcementGarrisonSetupByRanking(i - 1);
					if (reinforcementGarrisonSetupByRanking != null)
					{
						reinforcementGarrisonSetupByRanking.SetRanking(i);
					}
				}
				garrisonSetup.SetRanking(newRanking);
			}
			else
			{
				for (int i = garrisonSetup.Ranking; i < newRanking; i++)
				{
					EncounterGarrisonSetup reinforcementGarrisonSetupByRanking = this.GetReinforcementGarrisonSetupByRanking(i + 1);
					if (reinforcementGarrisonSetupByRanking != null)
					{
						reinforcementGarrisonSetupByRanking.SetRanking(i);
					}
				}
				garrisonSetup.SetRanking(newRanking);
			}
		}

		public EncounterGarrisonSetup AddGarrison(Garrison garrison, bool involveShips, bool lockShips, int ranking)
		{
			EncounterGarrisonSetup encounterGarrisonSetup = new EncounterGarrisonSetup(garrison, involveShips, lockShips, ranking);
			this.GarrisonSetups.Add(encounterGarrisonSetup);
			return encounterGarrisonSetup;
		}

		public EncounterGarrisonSetup GetGarrisonSetupByGUID(GameEntityGUID garrisonGUID)
		{
			for (int i = 0; i < this.GarrisonSetups.Count; i++)
			{
				if (this.GarrisonSetups[i].GarrisonGUID == garrisonGUID)
				{
					return this.GarrisonSetups[i];
				}
			}

			return null;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Layout: contender index, role as Int32, garrison count, each garrison setup's packed
		/// data, then the main garrison GUID as UInt64; Unpack must read in the same order.
		/// </summary>
		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.ContenderIndex);
			writer.Write((int)this.AssociatedGroupRole);
			writer.Write(this.GarrisonSetups.Count);
			for (int i = 0; i < this.GarrisonSetups.Count; i++)
			{
				this.GarrisonSetups[i].Pack(writer);
			}

			writer.Write((ulong)this.MainGarrisonGUID);
		}

		/// <summary>
		/// Unpacked garrison setups are appended to any already in the list. A failing garrison
		/// Unpack makes the result false, but reading goes on with the remaining entries and the
		/// GUID.
		/// </summary>
		public bool Unpack(BinaryReader reader)
		{
			bool result = true;
			this.ContenderIndex = reader.ReadInt32();
			this.AssociatedGroupRole = (EncounterGroupRole)reader.ReadInt32();
			int garrisonSetupCount = reader.ReadInt32();

			if (this.GarrisonSetups == null)
			{
				this.GarrisonSetups = new List<EncounterGarrisonSetup>(garrisonSetupCount);
			}

			for (int i = 0; i < garrisonSetupCount; i++)
			{
				EncounterGarrisonSetup encounterGarrisonSetup = new EncounterGarrisonSetup();
				result &= encounterGarrisonSetup.Unpack(reader);
				this.GarrisonSetups.Add(encounterGarrisonSetup);
			}

			this.MainGarrisonGUID = (GameEntityGUID)reader.ReadUInt64();

			return result;
		}



		/// <summary>
		/// The cost check runs first, so a ship that cannot pay is neither involved nor released.
		/// The event fires only when InvolveInEncounter returns true, and it carries the requested
		/// flag and the ship's Reinforcement flag.
		/// </summary>
		private void InvolveShipInEncounter(Encounter encounter, EncounterGarrisonSetup garrisonSetup, EncounterShipSetup shipSetup, bool involveInEncounter)
		{
			if (!this.CanShipPayEncounterCost(encounter, shipSetup.Ship))
			{
				return;
			}

			if (shipSetup != null && shipSetup.InvolveInEncounter(involveInEncounter))
			{
				this.OnShipInvolvedInEncounter(shipSetup, involveInEncounter, shipSetup.Reinforcement);
			}
		}

		private bool RemoveGarrisonSetup(EncounterGarrisonSetup garrisonSetup)
		{
			return this.GarrisonSetups.Remove(garrisonSetup);
		}

		/// <summary>
		/// Returns the first setup flagged Reinforcement that has the given ranking, or null;
		/// setups without that flag are never moved by SetGarrisonSetupRanking.
		/// </summary>
		private EncounterGarrisonSetup GetReinforcementGarrisonSetupByRanking(int ranking)
		{
			for (int i = 0; i < this.GarrisonSetups.Count; i++)
			{
				if (this.GarrisonSetups[i].Reinforcement && this.GarrisonSetups[i].Ranking == ranking)
				{
					return this.GarrisonSetups[i];
				}
			}

			return null;
		}

		private void OnShipInvolvedInEncounter(EncounterShipSetup ship, bool involvedInEncounter, bool reinforcement)
		{
			if (this.ShipInvolvedInEncounter != null)
			{
				this.ShipInvolvedInEncounter(this, new EncounterShipInvolvedInEncounterEventArgs(ship, involvedInEncounter, reinforcement));
			}
		}

		/// <summary>
		/// Disposes every garrison setup, then clears the list and sets it to null, so
		/// GarrisonSetups is null afterwards.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			if (disposing)
			{
				if (this.GarrisonSetups != null)
				{
					for (int i = 0; i < this.GarrisonSetups.Count; i++)
					{
						this.GarrisonSetups[i].Dispose();
					}

					this.GarrisonSetups.Clear();
					this.GarrisonSetups = null;
				}

				this.disposed = true;
			}
		}
	}
