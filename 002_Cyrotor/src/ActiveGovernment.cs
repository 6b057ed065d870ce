/*
 * Holds the government in force for a senate: the definition it runs, the definition to switch to
 * next, and a turn countdown. OnStart and OnEnd run the definition's action lists against a
 * Senate. BindSimulation and UnbindSimulation add and remove the definition's descriptors on a
 * simulation wrapper. SetDuration arms the countdown that TriggerElectionAfterDuration checks, and
 * both definitions are saved as database references.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class ActiveGovernment : ISimulationBindable, ISerializable
{
	public GovernmentDefinition Definition { get; private set; }

	public GovernmentDefinition NextGovernmentDefinition { get; private set; }

	public int RemainingTurns { get; set; }

	public bool ConsiderDuration { get; private set; }

	/// <summary>
	/// True only while a duration is in force, and then only if the current definition has the
	/// ElectionOnEnd tag or the next one has ElectionOnStart.
	/// </summary>
	public bool TriggerElectionAfterDuration
	{
		get
		{
			if (!this.ConsiderDuration)
			{
				return false;
			}
			if (this.Definition.Tags.Contains(GovernmentDefinition.Tag.ElectionOnEnd))
			{
				return true;
			}
			if (this.NextGovernmentDefinition != null && this.NextGovernmentDefinition.Tags.Contains(GovernmentDefinition.Tag.ElectionOnStart))
			{
				return true;
			}
			return false;
		}
	}

	public ActiveGovernment(GovernmentDefinition definition, GovernmentDefinition nextDefinition)
	{
		this.Definition = definition;
		// -1 means no countdown; ConsiderDuration stays false until SetDuration sees a positive
		// value.
		this.RemainingTurns = -1;
		// definition is dereferenced here when nextDefinition is null, so in that case it must not
		// be null.
		this.NextGovernmentDefinition = (nextDefinition ?? definition.NextGovernmentDefinition);
	}

	/// <summary>
	/// Leaves both definitions null and RemainingTurns at 0, so ToString, OnStart and the bind
	/// methods fail until Definition is filled in.
	/// </summary>
	protected ActiveGovernment()
	{
	}

	public override string ToString()
	{
		return this.Definition.Name;
	}

	/// <summary>
	/// Each value is passed to the serializer and whatever it returns is assigned back, so a value
	/// the serializer reads replaces the field.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
		this.ConsiderDuration = serializer.SerializeAttribute<bool>("ConsiderDuration", this.ConsiderDuration);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>(false);
		// Each definition goes through the GovernmentDefinition database, and the Element returned
		// by the serializer becomes the field's new value.
		DatabaseElementSerializer<GovernmentDefinition> databaseElementSerializer = new DatabaseElementSerializer<GovernmentDefinition>(this.Definition, database);
		databaseElementSerializer = serializer.SerializeElement<DatabaseElementSerializer<GovernmentDefinition>>("Definition", databaseElementSerializer);
		this.Definition = databaseElementSerializer.Element;
		databaseElementSerializer = new DatabaseElementSerializer<GovernmentDefinition>(this.NextGovernmentDefinition, database);
		databaseElementSerializer = serializer.SerializeElement<DatabaseElementSerializer<GovernmentDefinition>>("NextGovernmentDefinition", databaseElementSerializer);
		this.NextGovernmentDefinition = databaseElementSerializer.Element;
	}

	public void OnStart(Senate senate)
	{
		if (this.Definition.OnStartGovernmentActions == null)
		{
			return;
		}
		for (int i = 0; i < this.Definition.OnStartGovernmentActions.Length; i++)
		{
			this.Definition.OnStartGovernmentActions[i].Execute(senate, this);
		}
	}

	public void OnEnd(Senate senate)
	{
		if (this.Definition.OnEndGovernmentActions == null)
		{
			return;
		}
		for (int i = 0; i < this.Definition.OnEndGovernmentActions.Length; i++)
		{
			this.Definition.OnEndGovernmentActions[i].Execute(senate, this);
		}
	}

	/// <summary>
	/// With autoUnbind the descriptors are first removed by name, so binding again does not add
	/// them twice; Refresh runs once, after all additions.
	/// </summary>
	public void BindSimulation(SimulationObjectWrapper context, bool autoUnbind = false)
	{
		if (autoUnbind)
		{
			this.UnbindSimulation(context);
		}
		for (int i = 0; i < this.Definition.Descriptors.Length; i++)
		{
			context.AddDescriptor(this.Definition.Descriptors[i], false);
		}
		context.Refresh(false);
	}

	public void UnbindSimulation(SimulationObjectWrapper context)
	{
		for (int i = 0; i < this.Definition.Descriptors.Length; i++)
		{
			context.RemoveDescriptorByName(this.Definition.Descriptors[i].Name);
		}
		context.Refresh(false);
	}

	/// <summary>
	/// Rounds to whole turns: 3.6 gives 4 and arms the countdown, while 0.4 gives 0 and, like any
	/// negative value, leaves the duration ignored.
	/// </summary>
	public void SetDuration(float duration)
	{
		this.RemainingTurns = Mathf.RoundToInt(duration);
		this.ConsiderDuration = (this.RemainingTurns > 0);
	}
}
