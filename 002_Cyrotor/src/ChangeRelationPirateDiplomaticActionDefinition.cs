/*
 * Defines a pirate diplomatic action that lasts a number of turns scaled by game speed and carries
 * a relation state name read from XML. BuildEntityAction creates a
 * ChangeRelationPirateDiplomaticAction for the initiator's empire and ignores the context.
 * PostDeserialization logs an error when the relation state name is missing.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
[System.Xml.Serialization.XmlRootAttribute("ChangeRelationPirateDiplomaticAction")]
[System.Xml.Serialization.XmlTypeAttribute("ChangeRelationPirateDiplomaticAction")]
public partial class ChangeRelationPirateDiplomaticActionDefinition : PirateDiplomaticActionDefinition
{
	#region Constructors
	public ChangeRelationPirateDiplomaticActionDefinition() : base()
	{
	}
	#endregion
	#region Properties
	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}
	[System.Xml.Serialization.XmlAttribute]
	public int Duration { get; set; }
	[System.Xml.Serialization.XmlIgnore]
	public Cyrotor.StaticString RelationStateName { get; private set; }
	/// <summary>
	/// The RelationState XML attribute is stored as a StaticString through this string wrapper.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute("RelationState")]
	public string XmlSerializableRelationStateName
	{
		get
		{
			return this.RelationStateName;
		}
		set
		{
			this.RelationStateName = value;
		}
	}
	#endregion
	#region Methods
	/// <summary>
	/// Duration is multiplied by game speed and rounded up. For example, 3 at multiplier 2 gives 6,
	/// and 3 at 1.1 gives 3.3, which becomes 4.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		float gameSpeedMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		return (int)Math.Ceiling((double)(this.Duration * gameSpeedMultiplier));
	}
	/// <summary>
	/// The context is not used; only the initiator's empire is passed on.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		return new ChangeRelationPirateDiplomaticAction(entityActionID, this, initiator.GetEmpire());
	}
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Only logs the problem; the definition stays loaded with an empty relation state.
		if (Cyrotor.StaticString.IsNullOrEmpty(this.RelationStateName))
		{
			Data.LogError("{0} {1} has an invalid RelationStateName.", new object[]
			{
				base.GetType(),
				this.Name
			});
			return;
		}
	}
	#endregion
}
