/*
 * Datatable element that decides whether a game entity qualifies relative to a base entity,
 * through a set of combined filter flags. It also carries the alterations and prerequisites
 * attached to that filter, both read from XML elements. Prerequisites returns the same array as
 * XmlSerializablePrerequisites.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class EntityFilterDefinition : DatatableElement, IPrerequisiteProvider
{
	public EntityFilterDefinition()
	{

	}
	
	/// <summary>
	/// Elements are deserialized as SimulationEntityAlterationDefinition but stored through the
	/// abstract base type.
	/// </summary>
	[XmlElement(Type = typeof(SimulationEntityAlterationDefinition), ElementName = "SimulationAlteration")]
	public EntityAlterationDefinition[] AlterationDefinitions { get; set; }
	
	[DefaultValue(EntityFilterFlags.None)]
	[XmlAttribute]
	public EntityFilterFlags Filter { get; set; }
	
	[XmlAttribute]
	public EntityLocationType Location { get; set; }
	
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}
	
	[XmlElement(Type = typeof(PathPrerequisite),       ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }
	
	/// <summary>
	/// Flags act as alternatives, so any set flag whose condition holds makes the entity valid. For
	/// example, Me|OtherEmpire accepts the base entity itself or an entity of a different empire.
	/// None accepts every entity.
	/// </summary>
	public bool IsEntityValid(IGameEntity baseEntity, IGameEntity gameEntity)
	{
		if (this.Filter == EntityFilterFlags.None)
		{
			return true;
		}
		bool isSameEntity = false;
		if (gameEntity == baseEntity)
		{
			isSameEntity = true;
		}
		if ((this.Filter & EntityFilterFlags.Me) == EntityFilterFlags.Me && isSameEntity)
		{
			return true;
		}
		if ((this.Filter & EntityFilterFlags.Other) == EntityFilterFlags.Other && !isSameEntity)
		{
			return true;
		}
		// Empire flags are only tested when both entities provide an empire. Otherwise an entity
		// that failed the Me and Other checks is rejected.
		IEmpireProvider empireProvider = baseEntity as IEmpireProvider;
		IEmpireProvider gameEntityEmpireProvider = gameEntity as IEmpireProvider;
		if (empireProvider != null && gameEntityEmpireProvider != null)
		{
			bool isSameEmpire = gameEntityEmpireProvider.Empire == empireProvider.Empire;
			if ((this.Filter & EntityFilterFlags.SameEmpire) == EntityFilterFlags.SameEmpire && isSameEmpire)
			{
				return true;
			}
			if ((this.Filter & EntityFilterFlags.OtherEmpire) == EntityFilterFlags.OtherEmpire && !isSameEmpire)
			{
				return true;
			}
		}
		return false;
	}
}
