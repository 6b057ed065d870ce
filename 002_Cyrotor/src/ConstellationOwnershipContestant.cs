/*
 * Base for anything that can own a constellation, a single empire or an alliance. Subclasses
 * answer membership, naming and notification questions, while this class runs a two-phase colony
 * count: ResetAcc clears the accumulator, IncrementAcc is called once per counted colony, and
 * ValidateAcc publishes the result into ColoniesCount, so readers of ColoniesCount see the last
 * completed count rather than one in progress.
 */
#region Using Directives

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;

using UnityEngine;

#endregion

public abstract class ConstellationOwnershipContestant : ISerializable
{
	#region Fields

	public int ColoniesCount;

	#endregion

	#region Properties
	
	public int ColoniesCountAccumulator { get; private set; }

	#endregion

	#region Methods

	public abstract bool IsPartOfContestant(int empireIndex);
	
	public abstract int FindMostExpandedEmpire();

	public abstract bool BelongsToContestant(ColonizedStarSystem colony);

	public abstract bool HasRevealed(Constellation constellation);

	public IEnumerable<ColonizedStarSystem> FindOwnedStarSystems(Constellation constellation, IColonizedStarSystemRepositoryService colonizedStarSystemRepo)
	{
		// Lazy iterator over the constellation's key nodes that yields only colonies this
		// contestant owns; nothing runs until it is enumerated.
		foreach (GameNode node in constellation.StarSystemNodesToColonizeForConstellationOwnership)
		{
			ColonizedStarSystem colony = null;
			if (colonizedStarSystemRepo.TryGetColony(node.NodePosition, out colony))
			{
				if (this.BelongsToContestant(colony))
				{
					yield return colony;
				}
			}
		}
	}

	public abstract string GetLocalizedName(out Color color, IConstellationOwnershipStatusClient client);

	public abstract void NotifyOwnership(Constellation constellation, IConstellationOwnershipStatusClient client);

	public abstract int[] GetContestantIndices();

	#endregion

	#region ISerializable Members

	public abstract void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);

	public abstract void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);

	#endregion

	#region Accumulation

	public virtual void ResetAcc()
	{
		this.ColoniesCountAccumulator = 0;
	}

	public void IncrementAcc(int index)
	{
		this.ColoniesCountAccumulator++;
		// The index is passed on so subclasses can keep a count per empire.
		this.OnIncrementAcc(index);
	}

	public virtual void ValidateAcc()
	{
		this.ColoniesCount = this.ColoniesCountAccumulator;
	}

	protected virtual void OnIncrementAcc(int index)
	{
	}

	#endregion
}
