/*
 * Defines an action that a colonized star system runs on itself over time, without any context.
 * BuildEntityAction accepts only a ColonizedStarSystem initiator and wraps it in a
 * DecolonizeStarSystemAction. A request to build a context logs an error and yields null.
 * CheckInitiator runs the inherited initiator checks first and then refuses any system whose state
 * is not Outpost.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xna.Simulation;

/// <summary>
/// To declare an EntityActionDefinition. An EntityActionDefinition is a static datas/rules definition that shows how EntityAction works.
/// It serves to check if an EntityAction is possible and create it.
/// </summary>
[XmlRoot("DecolonizeStarSystemAction")]
[XmlType("DecolonizeStarSystemAction")]
public class DecolonizeStarSystemActionDefinition : StarSystemActionDefinition
{
	#region Properties

	/// <summary>
	/// No context is needed, so CanBeExecuted with no context skips both the context lookup and
	/// CheckContext.
	/// </summary>
	public override bool IsContextNeeded { get { return false; } }

	public override bool IsAbleToFindAvailableContexts { get { return false; } }

	public override bool ActionOverTime { get { return true; } }

	#endregion

	#region Public

	public DecolonizeStarSystemActionDefinition()
	{ }

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// A type test rather than a cast, so a wrong initiator yields null with a warning instead
		// of throwing.
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning(string.Format("The EntityAction could not be created because the initiator is not a StarSystem"));
			return null;
		}

		EntityAction entityAction = new DecolonizeStarSystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
		return entityAction;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Logged as an error because IsContextNeeded is false, so nothing should ask this
		// definition for a context.
		Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });

		return null;
	}

	#endregion

	#region Protected

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		// Inherited initiator checks run first, so the Outpost rule is only reached for initiators
		// they accept.
		if (!base.CheckInitiator(initiator, failureInfos))
			return false;

		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		// Only ColonizedStarSystem initiators are expected to get this far; the as-cast yields
		// null for any other type, and the assertion states that expectation.
		Game.AssertNotNull(colonizedStarSystem);

		// Only the Outpost state qualifies; Colony or any other state fails with
		// StarSystemStateIsntOutpost.
		if (colonizedStarSystem.State != StarSystemState.Outpost)
		{
			FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
			return false;
		}

		return true;
	}

	#endregion
}
