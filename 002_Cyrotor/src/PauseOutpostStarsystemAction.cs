/*
 * Marks a colonized star system's colonization as paused for as long as this action lives.
 * Initializing writes the action's Id into PauseColonizationActionID, which is asserted to be zero
 * beforehand. Finalizing asserts that the Id is still its own before setting it back to zero, so
 * only one such action is expected per system at a time.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;





public class PauseOutpostStarsystemAction : StarSystemAction
{
	public static readonly StaticString ActionDefinitionReference = "PauseOutpostStarSystemAction";

	public PauseOutpostStarSystemActionDefinition PauseOutpostStarSystemActionDefinition
	{
		get
		{
			return base.Definition as PauseOutpostStarSystemActionDefinition;
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// The action needs no context, so null is passed to the base.
	/// </summary>
	public PauseOutpostStarsystemAction(ulong entityActionID, PauseOutpostStarSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	protected PauseOutpostStarsystemAction()
	{
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		Game.Assert(this.ColonizedStarSystem.PauseColonizationActionID == 0UL);
		this.ColonizedStarSystem.PauseColonizationActionID = base.Id;
	}

	protected override void ClientFinalize()
	{
		Game.Assert(this.ColonizedStarSystem.PauseColonizationActionID == base.Id);
		this.ColonizedStarSystem.PauseColonizationActionID = 0UL;
		base.ClientFinalize();
	}
}
