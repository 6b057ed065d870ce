/*
 * Holds the representatives that sit on an owner's council and rebuilds them from election
 * results. ParseElectionResult with overwrite set clears the list and validates the result with
 * IsElectionResultValid. Only if the result is valid does it create one Representative per
 * candidate. AddFakeRepresentatives appends seats without any validation. After deserialization,
 * OnLoad must be called to restore Owner, because the protected constructor leaves it unset;
 * OnLoad then passes the call on to each representative. RandomSeed, MaxCandidates and IsFrozen
 * all read through Owner, so they depend on it being set.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class Council : ISerializable, IElectionResultInterpreter, IRepresentativesOwner, IRandomSeedProvider, IMaxElectionCandidateProvider
{
	public Council(ICouncilOwner owner)
	{
		this.Owner = owner;
	}

	protected Council()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The list is written under "Representatives" with each item tagged "Representative", and
		// on load the returned list replaces the field.
		this.representatives = serializer.SerializeElement<Representative>("Representatives", this.representatives, "Representative");
	}

	public IEnumerable<Representative> Representatives
	{
		get
		{
			return this.representatives;
		}
	}

	public ICouncilOwner Owner { get; internal set; }

	public int RandomSeed
	{
		get
		{
			// The seed comes from the owner's GUID, so the same owner always yields the same seed.
			return this.Owner.GUID.ToInt32(null);
		}
	}

	public int MaxCandidates
	{
		get
		{
			// The candidate limit is the owner's current population count.
			return this.Owner.PopulationCount;
		}
	}

	public int RepresentativesCount
	{
		get
		{
			return this.representatives.Count;
		}
	}

	public IPositioningService PositioningService
	{
		get
		{
			// The service is looked up lazily and cached once a non-null instance is returned.
			if (this.positioningService == null)
			{
				this.positioningService = Services.GetService<IPositioningService>();
			}
			return this.positioningService;
		}
	}

	/// <summary>
	/// Checks run in order: the list itself, then each entry, then each entry's Politics, and the
	/// first failure is returned. An empty candidate list counts as Valid.
	/// </summary>
	public Senate.ElectionResultCode IsElectionResultValid(ElectionResult electionResult)
	{
		if (electionResult.Candidates == null)
		{
			return Senate.ElectionResultCode.NullCandidates;
		}
		for (int i = 0; i < electionResult.Candidates.Count; i++)
		{
			ElectionResult.CandidateData candidateData = electionResult.Candidates[i];
			if (candidateData == null)
			{
				return Senate.ElectionResultCode.NullCandidateData;
			}
			if (candidateData.Politics == null)
			{
				return Senate.ElectionResultCode.NullPolitics;
			}
		}
		return Senate.ElectionResultCode.Valid;
	}

	public void OnLoad(ICouncilOwner owner)
	{
		this.Owner = owner;
		for (int i = 0; i < this.representatives.Count; i++)
		{
			this.representatives[i].OnLoad();
		}
	}

	public void ParseElectionResult(ElectionResult electionResult, bool overwrite)
	{
		if (overwrite)
		{
			// The list is cleared before validation, so an invalid result leaves the council empty
			// instead of keeping the old seats. With overwrite false, nothing changes.
			this.representatives.Clear();
			if (this.IsElectionResultValid(electionResult) != Senate.ElectionResultCode.Valid)
			{
				return;
			}
			for (int i = 0; i < electionResult.Candidates.Count; i++)
			{
				ElectionResult.CandidateData candidateData = electionResult.Candidates[i];
				Representative item = new Representative(this, candidateData.Affinity, candidateData.Politics);
				this.representatives.Add(item);
			}
		}
	}

	/// <summary>
	/// Adds count seats sharing one affinity and politics; a count of zero or less adds none.
	/// </summary>
	public void AddFakeRepresentatives(PoliticsDefinition politics, StaticString affinity, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Representative item = new Representative(this, affinity, politics);
			this.representatives.Add(item);
		}
	}

	/// <summary>
	/// Tallies seats by politics name, for example two "A" seats and one "B" seat give {A: 2, B:
	/// 1}; every representative is expected to have Politics set.
	/// </summary>
	public Dictionary<StaticString, int> GetRepresentativeCountByPolitics()
	{
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		for (int i = 0; i < this.representatives.Count; i++)
		{
			Representative representative = this.representatives[i];
			if (!dictionary.ContainsKey(representative.Politics.Name))
			{
				dictionary[representative.Politics.Name] = 0;
			}
			dictionary[representative.Politics.Name]++;
		}
		return dictionary;
	}

	public bool IsFrozen()
	{
		// The council is frozen only when the owner exposes a node position and the game node
		// there is locked; owners without a node position are never frozen.
		INodePositionProvider nodePositionProvider = this.Owner as INodePositionProvider;
		if (nodePositionProvider != null)
		{
			GameNode gameNode = this.PositioningService.GetGameNode(nodePositionProvider.NodePosition);
			if (gameNode != null && gameNode.IsLocked)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Drops every seat without touching Owner.
	/// </summary>
	public void Release()
	{
		this.representatives.Clear();
	}

	public List<Representative> representatives = new List<Representative>();

	private IPositioningService positioningService;
}
