/*
 * Counts the colonized star systems held by one or more empires and succeeds when that count lies
 * within an optional minimum and maximum. Initialize rebinds each configured argument from its
 * variable name to the quest's live variable. Execute reads those bound values, so Initialize must
 * succeed before Execute runs. Execute gathers candidate systems either from an explicit node list
 * or from each empire's interior department, and filters them by level, node type and state. It
 * then counts either all the systems that pass or only the largest group sharing one
 * constellation, and can write that count to an output variable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasSystems : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_HasSystems()
	{
		this.InSameConstellation = false;
		this.IgnoreOutposts = false;
	} // QuestExecutionTreeCondition_HasSystems()

	/// <summary>
	/// When true, the result is the size of the biggest same-constellation group instead of the
	/// total.
	/// </summary>
	[XmlAttribute(AttributeName = "InSameConstellation")]
	[DefaultValue(false)]
	public bool InSameConstellation { get; set; }
	/// <summary>
	/// When true, systems in the Outpost state are left out of the count.
	/// </summary>
	[XmlAttribute(AttributeName = "IgnoreOutposts")]
	[DefaultValue(false)]
	public bool IgnoreOutposts { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
	public QuestInputArgument Empires { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
	public QuestInputArgument MaximumAmount { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemType")]
	[DefaultValue(null)]
	public QuestInputArgument SystemType { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Systems")]
	[DefaultValue(null)]
	public QuestInputArgument Systems { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Count")]
	[DefaultValue(null)]
	public QuestOutputArgument Count { get; set; }
	/// <summary>
	/// When true and no explicit Systems list is given, an empire whose interior department reports
	/// CanUseRoots contributes only its home system.
	/// </summary>
	[XmlAttribute(AttributeName = "OnlyHomeSystemForRootUsers")]
	[DefaultValue(false)]
	public bool OnlyHomeSystemForRootUsers { get; set; }

	/// <summary>
	/// The base call handles inherited attributes before this type's own two flags are written or
	/// read.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.InSameConstellation = serializer.SerializeAttribute<bool>("InSameConstellation", this.InSameConstellation);
		this.IgnoreOutposts = serializer.SerializeAttribute<bool>("IgnoreOutposts", this.IgnoreOutposts);
	} // SerializeAttributes()

	/// <summary>
	/// Each property is assigned the serializer's return value, so the same method serves both
	/// writing and reading the arguments.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empires = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empires);
		this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
		this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
		this.Systems = serializer.SerializeElement<QuestInputArgument>("Systems", this.Systems);
		this.Count = serializer.SerializeElement<QuestOutputArgument>("Count", this.Count);
	} // SerializeElements()

	/// <summary>
	/// Each optional argument is rebuilt only when present, pairing its variable name with the
	/// variable the context resolves. The first invalid one stops initialization with false.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		if (this.SystemType != null)
		{
			this.SystemType = new QuestInputArgument(this.SystemType.VarName, context.RetrieveQuestVariableByName(this.SystemType.VarName));
			if (this.SystemType.IsValid == false) return false;
		}

		if (this.MinimumLevel != null)
		{
			this.MinimumLevel = new QuestInputArgument(this.MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
			if (this.MinimumLevel.IsValid == false) return false;
		}

		if (this.MaximumAmount != null)
		{
			this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
			if (this.MaximumAmount.IsValid == false) return false;
		}

		// Empires has no null guard, so a definition without it cannot initialize.
		this.Empires = new QuestInputArgument(this.Empires.VarName, context.RetrieveQuestVariableByName(this.Empires.VarName));
		if (this.Empires.IsValid == false) return false;

		if (this.MinimumAmount != null)
		{
			this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
			if (this.MinimumAmount.IsValid == false) return false;
		}

		if (this.Systems != null)
		{
			this.Systems = new QuestInputArgument(this.Systems.VarName, context.RetrieveQuestVariableByName(this.Systems.VarName));
			if (this.Systems.IsValid == false) return false;
		}

		// Count is an output: Execute writes into its OutputVariable instead of reading it.
		if (this.Count != null)
		{
			this.Count = new QuestOutputArgument(this.Count.VarName, context.RetrieveQuestVariableByName(this.Count.VarName));
			if (this.Count.IsValid == false) return false;
		}

		return true;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Empire> empires = null;
		// These defaults make unset inputs neutral: int.MinValue and int.MaxValue bounds accept
		// any count, an int.MinValue level lets every system pass, and an empty systemType skips
		// the type filter.
		int minimumAmount = int.MinValue;
		int maximumAmount = int.MaxValue;
		int minimumLevel = int.MinValue;
		string systemType = string.Empty;

		// Empires is read as a sequence, so several empires can be checked together. It is
		// enumerated again for every node in the explicit-list path below.
		if (this.Empires.TryGetEnumerableValue<Empire>(out empires) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.MinimumAmount != null && this.MinimumAmount.TryGetValue<int>(out minimumAmount) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.SystemType != null && this.SystemType.TryGetValue<string>(out systemType) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.MinimumLevel != null && this.MinimumLevel.TryGetValue<int>(out minimumLevel) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.MaximumAmount != null && this.MaximumAmount.TryGetValue<int>(out maximumAmount) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		IEnumerable<ColonizedStarSystem> colonizedStarSystems = null;
		// With an explicit list, each node is looked up in the repository once per empire. Only
		// the pairs where that empire holds a colonized system at the node's position are kept.
		if (this.Systems != null)
		{
			IEnumerable<GameNode> systems = null;
			if (this.Systems.TryGetEnumerableValue<GameNode>(out systems) == false)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Systems variable !", context.QuestDefinition.Name, this.GetType().ToString());
				return QuestExecutionState.Failure;
			}

			var repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(repositoryService);

			var list = new List<ColonizedStarSystem>();
			foreach (var node in systems)
			{
				foreach (var empire in empires)
				{
					ColonizedStarSystem system;
					if (repositoryService.TryGetValue(empire, node.NodePosition, out system))
					{
						list.Add(system);
					}
				}
			}

			colonizedStarSystems = list;
		}
		else
		{
			// Without a list, every colonized system of every empire is taken. The home-system
			// option narrows a roots-capable empire to its home system, or to nothing when it has
			// none.
			var list = new List<ColonizedStarSystem>();
			foreach (var empire in empires)
			{
				var DepartmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
				Game.AssertNotNull(DepartmentOfTheInterior);

				if (this.OnlyHomeSystemForRootUsers && DepartmentOfTheInterior.CanUseRoots())
				{
					if (DepartmentOfTheInterior.HomeSystem != null)
					{
						list.Add(DepartmentOfTheInterior.HomeSystem);
					}
				}
				else
				{
					list.AddRange(DepartmentOfTheInterior.ColonizedStarSystems);
				}
			}
			colonizedStarSystems = list;
		}

		Game.AssertNotNull(colonizedStarSystems);

		// Systems are skipped if they are below the minimum level, have the wrong node type, are
		// Lost, or are Outposts while IgnoreOutposts is set.
		var starSystemCounted = new List<ColonizedStarSystem>();
		foreach (var system in colonizedStarSystems)
		{
			if (system.Level < minimumLevel)
			{
				continue;
			}
			if (StaticString.IsNullOrEmpty(systemType) == false && !system.Node.Type.Equals(systemType))
			{
				continue;
			}
			if (system.State == StarSystemState.Lost)
			{
				continue;
			}
			if (system.State == StarSystemState.Outpost && this.IgnoreOutposts)
			{
				continue;
			}
			starSystemCounted.Add(system);
		}

		int counts = 0;
		// Example: counted systems in constellations A, A, B, A, B give lookup A=3 and B=2, so
		// counts becomes 3. With nothing counted the lookup is empty and counts stays 0.
		if (InSameConstellation)
		{
			var lookup = new Dictionary<GameEntityGUID, int>();
			for (int i = 0; i < starSystemCounted.Count(); i++)
			{
				var constGuid = starSystemCounted[i].Node.Constellation.GUID;
				if (!lookup.ContainsKey(constGuid))
				{
					lookup[constGuid] = 1;
				}
				else
				{
					lookup[constGuid]++;
				}
			}
			foreach (var c in lookup.Values)
			{
				if (counts < c)
				{
					counts = c;
				}
			}
		}
		else
		{
			counts = starSystemCounted.Count;
		}

		// The count is written before the range test, so the output holds it whether the condition
		// succeeds or fails.
		if (this.Count != null)
		{
			this.Count.OutputVariable.Object = counts;
		}

		// Both bounds are inclusive: with a minimum of 2 and a maximum of 3, counts of 2 and 3
		// succeed and 4 fails.
		if (counts >= minimumAmount && counts <= maximumAmount)
		{
			return QuestExecutionState.Success;
		}

		return QuestExecutionState.Failure;
	} // Execute()
}
