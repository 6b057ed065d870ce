/*
 * Abstract base for empire-initiated actions that run over time and need a context but cannot
 * search for one, so callers must supply it; it also carries deserialized fleet alteration lists.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Xml.Serialization;

public abstract class EmpireLocalActionDefinition : EmpireActionDefinition
{
	#region Xml Serialization

	[XmlElement(Type = typeof(EntityAlterationListDefinition), ElementName = "FleetAlterations")]
	public EntityAlterationListDefinition[] FleetEntityAlterations { get; set; }

	#endregion

	#region Properties

	public override bool IsContextNeeded
	{
		get { return true; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	#endregion

	#region Protected

	protected EmpireLocalActionDefinition()
	{ }

	#endregion
}
