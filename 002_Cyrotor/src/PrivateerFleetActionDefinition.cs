/*
 * Defines the privateer fleet action: it runs over time, uses no context, and can start only while
 * the initiating fleet is in orbit. BuildEntityAction wraps the fleet in a PrivateerFleetAction,
 * returning null with a warning for any other initiator.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Xna.Simulation;

[XmlRoot("PrivateerFleetAction")]
[XmlType("PrivateerFleetAction")]
public class PrivateerFleetActionDefinition : FleetActionDefinition
{
	public PrivateerFleetActionDefinition()
	{
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	public override bool IsContextNeeded
	{
		get
		{
			return false;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		return new PrivateerFleetAction(entityActionID, this, initiator as Fleet);
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// With IsContextNeeded false this should not be reached. Reaching it logs an error naming
		// the concrete type.
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
		{
			base.GetType()
		});
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		// A moving fleet fails with FleetNotInOrbit after the base checks pass.
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		return true;
	}
}
