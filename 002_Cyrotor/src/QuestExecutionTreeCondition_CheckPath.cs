/*
 * A quest condition node that runs a path prerequisite against one or more simulation objects and
 * turns the per-object results into Success or Failure. Initialize rebinds the two serialized
 * input arguments to the quest variables they name, and Execute then reads values from those bound
 * arguments. Execute accepts the objects as a sequence of simulation objects, of wrappers or of
 * providers, and unwraps the last two into a list. It then checks each object with one
 * PathPrerequisite built from the path string, and Composition decides whether one passing object
 * or every object is required.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using UnityEngine;
using Cyrotor.Unity.Gui;

using StaticString = Cyrotor.StaticString;
using Cyrotor;
using Cyrotor.Unity.Session;
using System.Collections;
using UnityEngine.Assertions;

/// <summary>
/// Data whose version is below 1 skips the AllowFailureIfNoSimObject attribute in
/// SerializeAttributes, so that property keeps the constructor default of false.
/// </summary>
[SerializationVersion(1)]
public class QuestExecutionTreeCondition_CheckPath : QuestExecutionTreeCondition
{
	/// <summary>
	/// Any succeeds as soon as one object passes the path, while All fails as soon as one object
	/// does not.
	/// </summary>
	public enum CheckComposition
	{
		Any,
		All
	}

    public QuestExecutionTreeCondition_CheckPath()
    {
        this.Composition = CheckComposition.Any;
        AllowFailureIfNoSimObject = false;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint version = versionProvider.GetVersionNumber();
        // The version check keeps older data readable, because it contains no
        // AllowFailureIfNoSimObject attribute.
        if (version >= 1) {
            this.AllowFailureIfNoSimObject = serializer.SerializeAttribute<bool>("AllowFailureIfNoSimObject", this.AllowFailureIfNoSimObject);
        }
    }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.SimulationObjects = serializer.SerializeElement<QuestInputArgument>("SimulationObject", this.SimulationObjects);
		this.Path = serializer.SerializeElement<QuestInputArgument>("Path", this.Path);
	}

	[XmlAttribute(AttributeName = "Composition"), DefaultValue(CheckComposition.Any)]
	public CheckComposition Composition
	{
		get;
		set;
	}

	[DefaultValue(false), XmlAttribute(AttributeName = "AllowFailureIfNoSimObject")]
	public bool AllowFailureIfNoSimObject
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SimulationObject")]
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

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// The serialized arguments only carry a variable name, so each is replaced by a new
		// argument bound to the variable the context finds under that name. VarName is read
		// without a null check, so both arguments must have been deserialized.
		this.SimulationObjects = new QuestInputArgument(this.SimulationObjects.VarName, context.RetrieveQuestVariableByName(this.SimulationObjects.VarName));
		this.Path = new QuestInputArgument(this.Path.VarName, context.RetrieveQuestVariableByName(this.Path.VarName));
		return this.SimulationObjects.IsValid && this.Path.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<SimulationObject> simulationObjects = null;
		IEnumerable<SimulationObject> directObjects;
		IEnumerable<SimulationObjectWrapper> wrappers;
		IEnumerable<ISimulationObjectProvider> providers;
		// The three accepted shapes are tried in this order, and the first that matches wins;
		// wrappers and providers are flattened to their SimulationObject so that the loop below
		// handles a single type.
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
			// This flag only silences the error log, and the node returns Failure whether or not
			// it is set.
			if (!AllowFailureIfNoSimObject)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SimulationObject !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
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
		// A single prerequisite and a single context are reused for every object, and only the
		// context's SimulationObject changes on each pass.
		PathPrerequisite pathPrerequisite = new PathPrerequisite(pathString, false, new string[0]);
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
		int checkedCount = 0;
		foreach (SimulationObject simulationObject in simulationObjects)
		{
			prerequisiteContext.SimulationObject = simulationObject;
			bool isValid = pathPrerequisite.Check(prerequisiteContext);
			if (GameManager.Preferences.QuestVerboseMode)
			{
				Quest.Log("[Quests] in quest {0}, a {1} node's Path {2} on {3} returned {4}", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString(),
					pathString,
					simulationObject.Name,
					isValid
				});
			}
			// With objects A failing and B passing, Any returns Success at B. With A passing and B
			// failing, All returns Failure at B.
			if (!isValid && this.Composition == CheckComposition.All)
			{
				return QuestExecutionState.Failure;
			}
			if (isValid && this.Composition == CheckComposition.Any)
			{
				return QuestExecutionState.Success;
			}
			// Only objects that did not end the loop early are counted, so a count of zero here
			// means the sequence was empty.
			checkedCount++;
		}
		if (checkedCount <= 0)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node's Input_SimulationObject is empty !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// The loop ended without returning early, so under All every object passed and under Any
		// none of them did.
		if (this.Composition == CheckComposition.All)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	}
}
