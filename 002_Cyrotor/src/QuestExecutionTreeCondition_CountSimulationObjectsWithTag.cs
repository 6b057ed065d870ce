/*
 * A quest condition that counts tagged simulation objects on two levels. Execute expands each
 * input object through Path into one flat list. For each of those objects, it expands through
 * SubPath and counts the results that carry Tag. SubComposition turns each such count into a pass
 * or a fail for that path object. Composition then turns the number of passing path objects into
 * the node's result. Initialize binds the inputs to quest variables by name; Minimum and
 * SubMinimum are optional and fall back to 1 in Execute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Collections;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using UnityEngine;

using StaticString = Cyrotor.StaticString;
using SimulationPath = Cyrotor.Unity.Simulation.SimulationPath;
using Cyrotor;
using Cyrotor.Unity.Session;
using System.Collections;
using UnityEngine.Assertions;

public class QuestExecutionTreeCondition_CountSimulationObjectsWithTag : QuestExecutionTreeCondition
{
	/// <summary>
	/// None requires a count of zero, Minimum requires at least the given minimum, and All requires
	/// the count to equal the number of objects examined.
	/// </summary>
	public enum CountValidationType
	{
		None,
		Minimum,
		All
    }

    /// <summary>
    /// These defaults match the DefaultValue attributes on the two properties, so an attribute left
    /// unserialized keeps the same meaning.
    /// </summary>
    public QuestExecutionTreeCondition_CountSimulationObjectsWithTag()
    {
        Composition = CountValidationType.Minimum;
        SubComposition = CountValidationType.Minimum;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Both compositions are read without a version check, and they overwrite the constructor
        // defaults only with what the serializer returns.
        Composition = serializer.SerializeAttribute<CountValidationType>("Composition", this.Composition);
        SubComposition = serializer.SerializeAttribute<CountValidationType>("SubComposition", this.SubComposition);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Path = serializer.SerializeElement<QuestInputArgument>("Path", this.Path);
        this.SubPath = serializer.SerializeElement<QuestInputArgument>("SubPath", this.SubPath);
        this.Minimum = serializer.SerializeElement<QuestInputArgument>("Minimum", this.Minimum);
        this.SubMinimum = serializer.SerializeElement<QuestInputArgument>("SubMinimum", this.SubMinimum);
        this.SimulationObjects = serializer.SerializeElement<QuestInputArgument>("SimulationObjects", this.SimulationObjects);
        this.Tag = serializer.SerializeElement<QuestInputArgument>("Tag", this.Tag);
    }

    [XmlAttribute(AttributeName = "Composition"), DefaultValue(CountValidationType.Minimum)]
    public CountValidationType Composition
    {
		get;
		set;
	}

	[XmlAttribute(AttributeName = "SubComposition"), DefaultValue(CountValidationType.Minimum)]
	public CountValidationType SubComposition
    {
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SimulationObjects")]
	public QuestInputArgument SimulationObjects
    {
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Path")]
	public QuestInputArgument Path
    {
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SubPath")]
	public QuestInputArgument SubPath
    {
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Tag")]
	public QuestInputArgument Tag
    {
		get;
		set;
	}

	[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Minimum")]
	public QuestInputArgument Minimum
    {
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SubMinimum"), DefaultValue(null)]
	public QuestInputArgument SubMinimum
    {
		get;
		set;
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Minimum and SubMinimum are rebound only when they were deserialized; if either is left
		// null, Execute uses 1 in its place.
		if (this.Minimum != null)
		{
			this.Minimum = new QuestInputArgument(this.Minimum.VarName, context.RetrieveQuestVariableByName(this.Minimum.VarName));
			if (!this.Minimum.IsValid)
			{
				return false;
            }
        }
		if (this.SubMinimum != null)
		{
			this.SubMinimum = new QuestInputArgument(this.SubMinimum.VarName, context.RetrieveQuestVariableByName(this.SubMinimum.VarName));
			if (!this.SubMinimum.IsValid)
			{
				return false;
			}
		}
		// These four arguments are rebound unconditionally, so each must have been deserialized.
		// All four must bind validly for Initialize to succeed.
		this.SimulationObjects = new QuestInputArgument(this.SimulationObjects.VarName, context.RetrieveQuestVariableByName(this.SimulationObjects.VarName));
		this.SubPath = new QuestInputArgument(this.SubPath.VarName, context.RetrieveQuestVariableByName(this.SubPath.VarName));
		this.Path = new QuestInputArgument(this.Path.VarName, context.RetrieveQuestVariableByName(this.Path.VarName));
		this.Tag = new QuestInputArgument(this.Tag.VarName, context.RetrieveQuestVariableByName(this.Tag.VarName));
		return this.SimulationObjects.IsValid && this.SubPath.IsValid && this.Path.IsValid && this.Tag.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<SimulationObject> simulationObjects = null;
		IEnumerable<SimulationObject> directObjects;
		IEnumerable<SimulationObjectWrapper> wrappers;
		IEnumerable<ISimulationObjectProvider> providers;
		// The same three shapes as in the other path conditions are tried in order, and wrappers
		// and providers are flattened to their SimulationObject.
		if (this.SimulationObjects.TryGetEnumerableValue<SimulationObject>(out directObjects))
		{
			simulationObjects = directObjects;
		}
		else if (this.SimulationObjects.TryGetEnumerableValue<SimulationObjectWrapper>(out wrappers))
		{
			List<SimulationObject> wrappedObjects = new List<SimulationObject>();
			foreach (SimulationObjectWrapper simulationObjectWrapper in wrappers)
			{
				wrappedObjects.Add(simulationObjectWrapper.SimulationObject);
			}
			simulationObjects = wrappedObjects;
		}
		else if (this.SimulationObjects.TryGetEnumerableValue<ISimulationObjectProvider>(out providers))
		{
			List<SimulationObject> providedObjects = new List<SimulationObject>();
			foreach (ISimulationObjectProvider simulationObjectProvider in providers)
			{
				providedObjects.Add(simulationObjectProvider.SimulationObject);
			}
			simulationObjects = providedObjects;
		}
		else
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SimulationObjects !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		string pathString = null;
		if (!this.Path.TryGetValue<string>(out pathString))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Path !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		string subPathString = null;
		if (!this.SubPath.TryGetValue<string>(out subPathString))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SubPath !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		string tagName = null;
		if (!this.Tag.TryGetValue<string>(out tagName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Tag !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// The count thresholds start at 1 and are overwritten only when the matching argument is
		// present and holds an int.
		int minimum = 1;
		if (this.Minimum != null)
		{
			int minimumValue;
			if (!this.Minimum.TryGetValue<int>(out minimumValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Count !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			minimum = minimumValue;
		}
		int subMinimum = 1;
		if (this.SubMinimum != null)
		{
			int subMinimumValue;
			if (!this.SubMinimum.TryGetValue<int>(out subMinimumValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Count !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			subMinimum = subMinimumValue;
		}
		SimulationPath simulationPath = new SimulationPath(pathString);
		SimulationPath subSimulationPath = new SimulationPath(subPathString);
		// All objects reached through Path are added to one list. If two input objects reach the
		// same object, it appears twice and is judged twice.
		List<SimulationObject> pathObjects = new List<SimulationObject>();
		foreach (SimulationObject simulationObject in simulationObjects)
		{
			pathObjects.AddRange(simulationPath.GetValidatedObjects(simulationObject));
		}
		int validatedCount = 0;
		for (int i = 0; i < pathObjects.Count; i++)
		{
			int taggedCount = 0;
			// Each path object gets its own SubPath expansion, and the tag count is taken over
			// that expansion alone.
			SimulationObject[] validatedObjects = subSimulationPath.GetValidatedObjects(pathObjects[i]);
			for (int j = 0; j < validatedObjects.Length; j++)
			{
				if (validatedObjects[j].Tags.Contains(tagName))
				{
					taggedCount++;
				}
			}
			// With SubMinimum 2 and three sub objects of which two carry the tag, Minimum passes,
			// All fails and None fails. With no sub objects at all, None and All both pass (0
			// equals 0), while Minimum fails for any SubMinimum above 0.
			switch (this.SubComposition)
			{
			case CountValidationType.None:
				if (taggedCount == 0)
				{
					validatedCount++;
				}
				break;
			case CountValidationType.Minimum:
				if (taggedCount >= subMinimum)
				{
					validatedCount++;
				}
				break;
			case CountValidationType.All:
				if (taggedCount == validatedObjects.Length)
				{
					validatedCount++;
				}
				break;
			}
		}
		// With four path objects of which three passed, and a Minimum of 1, Minimum gives Success
		// and All gives Failure. An empty path list makes None and All succeed and Minimum fail.
		switch (this.Composition)
		{
		case CountValidationType.None:
			if (validatedCount == 0)
			{
				return QuestExecutionState.Success;
			}
			break;
		case CountValidationType.Minimum:
			if (validatedCount >= minimum)
			{
				return QuestExecutionState.Success;
			}
			break;
		case CountValidationType.All:
			if (validatedCount == pathObjects.Count)
			{
				return QuestExecutionState.Success;
			}
			break;
		}
		// This is reached when the selected composition's test is not met; each case breaks out of
		// the switch to get here.
		return QuestExecutionState.Failure;
	}
}
