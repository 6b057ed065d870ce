/*
 * Contestant standing for one major empire alone: membership, colony ownership and exploration all
 * reduce to comparing against its single EmpireIndex, which is also the only value serialized. Its
 * display name and color come from the GUI wrapper for that empire.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;
using Cyrotor.Unity.Gui;

#endregion

public class ConstellationOwnershipEmpireContestant : ConstellationOwnershipContestant
{
	#region Constructors

	public ConstellationOwnershipEmpireContestant()
	{
		// Used when deserializing; the index stays -1 until SerializeAttributes restores it.
		this.EmpireIndex = -1;
	}

	public ConstellationOwnershipEmpireContestant(MajorEmpire empire)
	{
		this.EmpireIndex = empire.Index;
	}

	#endregion

	#region Properties

	public int EmpireIndex { get; private set; }

	#endregion

	#region Methods

	public override bool IsPartOfContestant(int empireIndex)
	{
		return this.EmpireIndex == empireIndex;
	}

	public override int FindMostExpandedEmpire()
	{
		// A lone empire is trivially its own most expanded member.
		return this.EmpireIndex;
	}

	public override bool BelongsToContestant(ColonizedStarSystem colony)
	{
		if (colony != null)
		{
			return this.EmpireIndex == colony.EmpireIndex;
		}

		return false;
	}

	public override bool HasRevealed(Constellation constellation)
	{
		if (constellation != null)
		{
			return constellation.Exploration.GetState(this.EmpireIndex) >= EntityExploration.State.Revealed;
		}

		return false;
	}

	public override string GetLocalizedName(out Color color, IConstellationOwnershipStatusClient client)
	{
		// Uses the global GUI service rather than the client argument, with the local player's
		// empire passed as the viewer.
		GuiEmpire guiEmpireCurrentOwner = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireIndex);
		color = guiEmpireCurrentOwner.Color;
		return guiEmpireCurrentOwner.GetLeaderName(Gui.PlayerEmpire, false, false, false, false, "%EmpireYouTitle");
	}

	public override void NotifyOwnership(Constellation constellation, IConstellationOwnershipStatusClient client)
	{
		Empire empire = client.Game.Empires[this.EmpireIndex];
		client.EventService.Notify(new EventConstellationOwned(empire, constellation));
	}

	public override int[] GetContestantIndices()
	{
		// Builds a new one-element array on each call, so callers may modify it freely.
		return new int[] { this.EmpireIndex };
	}

	#endregion

	#region ISerializable Members

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
	}

	/// <summary>
	/// Nothing to write; the index travels as an attribute.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	#endregion
}
