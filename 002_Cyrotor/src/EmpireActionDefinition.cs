using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xna.Simulation;

/// <summary>
/// To declare an EntityActionDefinition. An EntityActionDefinition is a static datas/rules definition that shows how EntityAction works.
/// It serves to check if an EntityAction is possible and create it.
/// </summary>
public abstract class EmpireActionDefinition : EntityActionDefinition
{
	#region Protected

	protected EmpireActionDefinition()
	{}

	/// <summary>
	/// Non-empire initiators are rejected before the base entity filters run, and without any
	/// failure info.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfo = null)
	{
		if (!(initiator is Empire))
			return false;

		if (!base.CheckInitiator(initiator, failureInfo))
			return false;

		return true;
	}

	#endregion
}
