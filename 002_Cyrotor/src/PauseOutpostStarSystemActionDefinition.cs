/*
 * Defines an action that an outpost star system runs over several turns without a target context.
 * CheckInitiator passes only when the base checks pass and the system is in Outpost state.
 * BuildEntityAction wraps the system in a PauseOutpostStarsystemAction. Requests for a context are
 * logged as errors and return null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
[System.Xml.Serialization.XmlRootAttribute("PauseOutpostStarSystemAction")]
[System.Xml.Serialization.XmlTypeAttribute("PauseOutpostStarSystemAction")]
public partial class PauseOutpostStarSystemActionDefinition : StarSystemActionDefinition
{
	#region Constructors
	public PauseOutpostStarSystemActionDefinition() : base()
	{
	}
	#endregion
	#region Properties
	/// <summary>
	/// No context is needed, and none can be searched for, so callers never go through
	/// BuildEntityActionContext.
	/// </summary>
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
	#endregion
	#region Methods
	/// <summary>
	/// A non-ColonizedStarSystem initiator logs a warning and returns null; the context argument is
	/// ignored.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[0]);
			return null;
		}
		EntityAction entityAction = new PauseOutpostStarsystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
		return entityAction;
	}
	/// <summary>
	/// Called only by mistake, since the action uses no context; always logs an error and returns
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
	/// The same outpost-state check as OutpostActionDefinition, but with no migration flux
	/// requirement.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		if (colonizedStarSystem.State != StarSystemState.Outpost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
			return false;
		}
		return true;
	}
	#endregion
}
