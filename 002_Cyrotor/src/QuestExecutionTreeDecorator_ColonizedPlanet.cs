/*
 * Decorator that counts colonizations by the event's empire that match an optional target planet
 * and planet type. It succeeds once the count reaches InputCount and writes the planet and its
 * system node to optional output variables. The running count is serialized with the other
 * elements so it persists across saves.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// Version 1 added OutputSystem to the serialized elements.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_ColonizedPlanet : QuestExecutionTreeDecorator_EmpireEvent<EventOnColonizedPlanet>
{
	public QuestExecutionTreeDecorator_ColonizedPlanet()
	{
		// With the default of 1, the first matching colonization succeeds.
		InputCount = 1;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		TargetPlanet = serializer.SerializeElement<QuestInputArgument>("PlanetName", TargetPlanet);
		PlanetType = serializer.SerializeElement<QuestInputArgument>("PlanetType", PlanetType);
		OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("ColonizedPlanet", OutputPlanet);
		// Persisting the counter keeps partial progress toward InputCount.
		colonizationCount = serializer.SerializeElement<int>("ColonizationCount", colonizationCount);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Data written before version 1 has no OutputSystem element, so OutputSystem stays null
		// and no system is output.
		if (versionNumber >= 1u)
		{
			OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", OutputSystem);
		}
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
	[DefaultValue(null)]
	public QuestInputArgument TargetPlanet { get; set; }

	[XmlElement(Type = typeof(int), ElementName = "Input_Count")]
	[DefaultValue(1)]
	public int InputCount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetType")]
	[DefaultValue(null)]
	public QuestInputArgument PlanetType { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputPlanet { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_System")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set; }

	/// <summary>
	/// All four arguments use the same binding: each is rebuilt around the named quest variable and
	/// initialization fails if it is invalid.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (TargetPlanet != null)
		{
			TargetPlanet = new QuestInputArgument(TargetPlanet.VarName, context.RetrieveQuestVariableByName(TargetPlanet.VarName));
			if (!TargetPlanet.IsValid)
			{
				return false;
			}
		}
		if (PlanetType != null)
		{
			PlanetType = new QuestInputArgument(PlanetType.VarName, context.RetrieveQuestVariableByName(PlanetType.VarName));
			if (!PlanetType.IsValid)
			{
				return false;
			}
		}
		if (OutputPlanet != null)
		{
			OutputPlanet = new QuestOutputArgument(OutputPlanet.VarName, context.RetrieveQuestVariableByName(OutputPlanet.VarName));
			if (!OutputPlanet.IsValid)
			{
				return false;
			}
		}
		if (OutputSystem != null)
		{
			OutputSystem = new QuestOutputArgument(OutputSystem.VarName, context.RetrieveQuestVariableByName(OutputSystem.VarName));
			if (!OutputSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOnColonizedPlanet e)
	{
		ColonizedPlanet colonizedPlanet = e.ColonizedPlanet;
		Game.AssertNotNull(colonizedPlanet);
		if (TargetPlanet != null)
		{
			Planet planet = null;
			if (!TargetPlanet.TryGetValue<Planet>(out planet))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target planet !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Planets are compared by reference.
			if (colonizedPlanet.Planet != planet)
			{
				return QuestExecutionState.Running;
			}
		}
		if (PlanetType != null)
		{
			string text = null;
			if (!PlanetType.TryGetValue<string>(out text))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid planet type !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The planet type variable holds a string, which is compared with the colonized
			// planet's Type.
			if (!colonizedPlanet.Planet.Type.Equals(text))
			{
				return QuestExecutionState.Running;
			}
		}
		// Counted only after the planet filters pass. Example with InputCount 3: the first two
		// matches return Running and the third returns Success. The counter is never reset, so
		// later matches also succeed.
		this.colonizationCount++;
		if (this.colonizationCount < InputCount)
		{
			return QuestExecutionState.Running;
		}
		// Outputs are assigned only on success.
		if (OutputPlanet != null && OutputPlanet.IsValid)
		{
			OutputPlanet.OutputVariable.Object = colonizedPlanet.Planet;
		}
		if (OutputSystem != null && OutputSystem.IsValid)
		{
			OutputSystem.OutputVariable.Object = colonizedPlanet.ColonizedStarSystem.Node;
		}
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// Number of matching colonizations seen so far, read and written through SerializeElements.
	/// </summary>
	private int colonizationCount;
}
