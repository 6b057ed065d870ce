/*
 * Requests anticipated elections as soon as possible, unless the senate's CancelNextForcedElection
 * flag is set, in which case that flag is consumed instead. Its "Election" tag becomes
 * "ElectionOnStart" or "ElectionOnEnd" on the owning definition.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class GovernmentAction_ForceElections : GovernmentAction
{
	private static readonly Tags ReadOnlyTags = new Tags(new string[]
	{
		"Election"
	});

	public override Tags Tags
	{
		get
		{
			return GovernmentAction_ForceElections.ReadOnlyTags;
		}
	}

	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new NullReferenceException("senate");
		}
		// One cancel flag absorbs exactly one forced election: it is reset and nothing is forced.
		if (senate.CancelNextForcedElection)
		{
			senate.CancelNextForcedElection = false;
			return;
		}
		senate.ForceAnticipatedElectionsAsap = true;
	}
}
