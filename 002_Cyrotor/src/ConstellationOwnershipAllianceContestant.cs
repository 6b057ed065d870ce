/*
 * Represents an alliance as one contestant for constellation ownership, answering membership,
 * colony and exploration questions for all of its member empires at once. UpdateAlliance rebuilds
 * the member index list and a per-member colony counter from the alliance. The accumulation
 * overrides fill that counter during a recount and, on validation, pick the member with the most
 * colonies as the most expanded empire. The default constructor serves deserialization, which
 * restores only the alliance GUID, the member indices and the last most expanded empire, so the
 * counter is allocated lazily on the next reset.
 */
#region Using Directives

using System;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

using UnityEngine;

#endregion

public class ConstellationOwnershipAllianceContestant : ConstellationOwnershipContestant
{
	#region Fields

	/// <summary>
	/// Empire indices of the alliance members, in the order the alliance enumerates them;
	/// detailedCount runs parallel to it, one counter per member.
	/// </summary>
	private int[] empiresIndices;
	/// <summary>
	/// Member index with the most counted colonies at the last validation, or -1 when none has any;
	/// it is serialized, so it survives a reload.
	/// </summary>
	private int lastMostExpandedEmpire = -1;

	/// <summary>
	/// Set by every increment so ValidateAcc only rescans detailedCount after a recount has touched
	/// it; not serialized.
	/// </summary>
	private bool dirtyLastMostExpandedEmpire;

	private int[] detailedCount;

	#endregion

	#region Constructors

	public ConstellationOwnershipAllianceContestant()
	{
		// For deserialization purpose only
		this.empiresIndices = null;
		this.detailedCount = null;
		this.AllianceGUID = GameEntityGUID.Zero;
	}

	public ConstellationOwnershipAllianceContestant(Alliance alliance)
	{
		this.AllianceGUID = alliance.GUID;
		// UpdateAlliance asserts that the GUIDs match, so AllianceGUID must be set before this
		// call.
		this.UpdateAlliance(alliance);
	}

	#endregion

	#region Properties

	public GameEntityGUID AllianceGUID { get; private set; }

	#endregion

	#region Methods

	public void UpdateAlliance(Alliance alliance)
	{
		Diagnostics.Assert(alliance.GUID == this.AllianceGUID);
		// Sized from EmpireCount and then filled by enumerating the alliance, so both must agree
		// for every entry to be written.
		this.empiresIndices = new int[alliance.EmpireCount];
		int index = 0;
		foreach (AllianceEmpire allianceEmpire in alliance)
		{
			this.empiresIndices[index++] = allianceEmpire.Empire.Index;
		}
		// Any membership change discards the previous per-member counts; they are rebuilt on the
		// next recount.
		this.detailedCount = new int[this.empiresIndices.Length];
		Array.Clear(this.detailedCount, 0, this.detailedCount.Length);
	}

	#endregion

	#region ConstellationOwnershipContestant members

	public override bool IsPartOfContestant(int empireIndex)
	{
		for (int i = 0; i < this.empiresIndices.Length; i++)
		{
			if (this.empiresIndices[i] == empireIndex)
			{
				return true;
			}
		}

		return false;
	}

	public override int FindMostExpandedEmpire()
	{
		// Returns the value cached by the last ValidateAcc instead of scanning, so it lags until
		// accumulation is validated.
		return this.lastMostExpandedEmpire;
	}

	public override bool BelongsToContestant(ColonizedStarSystem colony)
	{
		if (colony != null)
		{
			for (int i = 0; i < this.empiresIndices.Length; i++)
			{
				if (this.empiresIndices[i] == colony.EmpireIndex)
				{
					return true;
				}
			}
		}

		return false;
	}

	public override bool HasRevealed(Constellation constellation)
	{
		if (constellation != null)
		{
			for (int i = 0; i < this.empiresIndices.Length; i++)
			{
				if (constellation.Exploration.GetState(this.empiresIndices[i]) >= EntityExploration.State.Revealed)
				{
					return true;
				}
			}
		}

		return false;
	}

	public override string GetLocalizedName(out Color color, IConstellationOwnershipStatusClient client)
	{
		// Alliances always report white; the name comes from the alliance repository and is null
		// if the repository or the alliance is missing.
		color = Color.white;
		string ownerName = null;
		Diagnostics.Assert(client.AllianceRepository != null);
		if (client.AllianceRepository != null)
		{
			Alliance alliance = client.AllianceRepository.GetAlliance(this.AllianceGUID);
			Diagnostics.Assert(alliance != null);
			if (alliance != null)
			{
				ownerName = alliance.LocalizedName;
			}
		}

		return ownerName;
	}

	public override void NotifyOwnership(Constellation constellation, IConstellationOwnershipStatusClient client)
	{
		// Raises one ownership event per member empire through the client's event service; nothing
		// is raised if the alliance is no longer in the repository.
		Alliance alliance = client.AllianceRepository.GetAlliance(this.AllianceGUID);
		if (alliance != null)
		{
			foreach (AllianceEmpire allianceEmpire in alliance)
			{
				client.EventService.Notify(new EventConstellationOwned(allianceEmpire.Empire, constellation));
			}
		}
	}

	public override int[] GetContestantIndices()
	{
		// Returns the internal array itself, so a caller that writes into it changes this
		// contestant's membership.
		return this.empiresIndices;
	}

	#endregion

	#region ISerializable Members

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.AllianceGUID = serializer.SerializeAttribute<GameEntityGUID>("AllianceGuid", this.AllianceGUID);
		this.lastMostExpandedEmpire = serializer.SerializeAttribute<int>("MostExpandedEmpire", this.lastMostExpandedEmpire);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.empiresIndices = serializer.SerializeElement<int>("EmpiresIndices", this.empiresIndices);
	}

	#endregion

	#region Accumulation

	public override void ResetAcc()
	{
		base.ResetAcc();
		// After deserialization detailedCount is null; allocating it here is what lets
		// OnIncrementAcc run, so a reset must come before any increment.
		if (this.detailedCount == null)
		{
			this.detailedCount = new int[this.empiresIndices.Length];
		}

		Array.Clear(this.detailedCount, 0, this.detailedCount.Length);
	}

	public override void ValidateAcc()
	{
		base.ValidateAcc();
		if (this.dirtyLastMostExpandedEmpire)
		{
			this.lastMostExpandedEmpire = -1;
			// Only a strictly larger count replaces the leader, so ties go to the earlier member
			// and all-zero counts leave -1. Example: members [3, 5, 7] with counts [2, 4, 4] give
			// 5.
			int mock = 0;
			if (this.detailedCount != null)
			{
				for (int i = 0; i < this.detailedCount.Length; i++)
				{
					if (mock < this.detailedCount[i])
					{
						this.lastMostExpandedEmpire = this.empiresIndices[i];
						mock = this.detailedCount[i];
					}
				}
			}

			this.dirtyLastMostExpandedEmpire = false;
		}
	}

	protected override void OnIncrementAcc(int detailIndex)
	{
		// detailIndex is the colony's empire index; an index that matches no member changes no
		// count, though the dirty flag is still set.
		this.dirtyLastMostExpandedEmpire = true;
		for (int i = 0; i < this.empiresIndices.Length; i++)
		{
			if (this.empiresIndices[i] == detailIndex)
			{
				this.detailedCount[i]++;
				return;
			}
		}
	}

	#endregion
}
