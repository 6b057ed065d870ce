/*
 * A variant of the outpost action that can never run. CheckInitiator always fails with a "Discard"
 * failure entry, BuildEntityAction returns null, and ActionOverTime is false. It keeps the
 * inherited XML properties, descriptors and cost variables.
 */
using System.Collections.Generic;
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
[System.Xml.Serialization.XmlRootAttribute("OutpostActionMigrationDefinition")]
[System.Xml.Serialization.XmlTypeAttribute("OutpostActionMigrationDefinition")]
public partial class OutpostActionMigrationDefinition : OutpostActionDefinition
{
	#region Constructors
	public OutpostActionMigrationDefinition() : base()
	{
	}
	#endregion
	#region Properties
	public override bool ActionOverTime
	{
		get
		{
			return false;
		}
	}
	#endregion
	#region Methods
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		return null;
	}
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		// The base checks are not called, so "Discard" is the only failure entry this check adds.
		FailureInfo.Add(new Cyrotor.StaticString("Discard"), failureInfos);
		return false;
	}
	#endregion
}
