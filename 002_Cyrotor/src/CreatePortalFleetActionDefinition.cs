/*
 * Defines the portal-creation fleet action, which takes no context and runs over time.
 * BuildEntityAction creates a CreatePortalFleetAction for any Fleet initiator.
 * BuildEntityActionContext only logs an error and returns null. The only extra initiator rule is
 * that the fleet must be in orbit.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("CreatePortalFleetAction"), XmlType("CreatePortalFleetAction")]
public class CreatePortalFleetActionDefinition : FleetActionDefinition
{
	public CreatePortalFleetActionDefinition()
	{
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

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The context argument is ignored. Only the initiator's type matters, and a non-Fleet logs an
	/// error and returns null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new CreatePortalFleetAction(entityActionID, this, fleet);
	}

	/// <summary>
	/// Since IsContextNeeded is false, every call logs an error naming the runtime type and returns
	/// null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
		{
			base.GetType()
		});
		return null;
	}

	/// <summary>
	/// Base checks run first. A fleet out of orbit then gets FleetNotInOrbit and is refused.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		return true;
	}
}
