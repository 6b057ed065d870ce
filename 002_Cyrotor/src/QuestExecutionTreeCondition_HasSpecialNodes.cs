/*
 * A quest condition node that counts special nodes influenced by a system of the given empire,
 * optionally only those whose definition has a given name. It succeeds when the count falls within
 * inclusive minimum and maximum bounds. The candidate nodes come from a quest variable when one is
 * declared, and otherwise from every special node of the galaxy, found through the IGameService.
 * Initialize rebinds each declared input. In Execute, any input that is declared but cannot be
 * read logs an error and returns Failure at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasSpecialNodes : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	/// <summary>
	/// Execute and Initialize both treat a null MaximumAmount as absent, which leaves the upper
	/// bound at int.MaxValue.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
	public QuestInputArgument MaximumAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeType")]
	[DefaultValue(null)]
	public QuestInputArgument SpecialNodeType { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Nodes")]
	[DefaultValue(null)]
	public QuestInputArgument Nodes { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Empire = serializer.SerializeElement("Empire", Empire);
		MinimumAmount = serializer.SerializeElement("MinimumAmount", MinimumAmount);
		MaximumAmount = serializer.SerializeElement("MaximumAmount", MaximumAmount);
		SpecialNodeType = serializer.SerializeElement("SpecialNodeType", SpecialNodeType);
		Nodes = serializer.SerializeElement("Nodes", Nodes);
	}

	public QuestExecutionTreeCondition_HasSpecialNodes()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		if (SpecialNodeType != null)
		{
			SpecialNodeType = new QuestInputArgument(SpecialNodeType.VarName, context.RetrieveQuestVariableByName(SpecialNodeType.VarName));
			if (!SpecialNodeType.IsValid)
			{
				return false;
			}
		}
		if (MaximumAmount != null)
		{
			MaximumAmount = new QuestInputArgument(MaximumAmount.VarName, context.RetrieveQuestVariableByName(MaximumAmount.VarName));
			if (!MaximumAmount.IsValid)
			{
				return false;
			}
		}
		// Empire is the one required input: it is rebound without a null check, and an invalid
		// empire stops initialization.
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		if (!Empire.IsValid)
		{
			return false;
		}
		if (MinimumAmount != null)
		{
			MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
			if (!MinimumAmount.IsValid)
			{
				return false;
			}
		}
		if(Nodes != null)
		{
			Nodes = new QuestInputArgument(Nodes.VarName, context.RetrieveQuestVariableByName(Nodes.VarName));
			if (!Nodes.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		// The defaults span the whole int range, so an undeclared bound never rejects a count. For
		// example, with only a maximum of 2, counts from 0 to 2 succeed.
		int minAmount = Int32.MinValue;
		int maxAmount = Int32.MaxValue;
		// An empty name means no filter on the definition.
		string nodeName = string.Empty;

		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			return QuestExecutionState.Failure;
		}

		// The && skips TryGetValue when the input is undeclared, so the default bound survives.
		if (MinimumAmount != null && !MinimumAmount.TryGetValue(out minAmount))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			return QuestExecutionState.Failure;
		}

		if (SpecialNodeType != null && !SpecialNodeType.TryGetValue(out nodeName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			return QuestExecutionState.Failure;
		}

		if (MaximumAmount != null && !MaximumAmount.TryGetValue(out maxAmount))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			return QuestExecutionState.Failure;
		}
		
		IEnumerable<SpecialNode> specialNodes = null;
		if (Nodes != null)
		{
			// The variable must hold an enumerable of SpecialNode. Anything else fails the node
			// instead of falling back to the galaxy.
			if (!Nodes.TryGetEnumerableValue(out specialNodes))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Systems variable !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
				return QuestExecutionState.Failure;
			}
		}
		else
		{
			// The fallback needs a running game with a galaxy. Each link in that chain is asserted
			// before use.
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(game);
			Galaxy galaxy = game.Galaxy;
			Game.AssertNotNull(galaxy);
			specialNodes = galaxy.SpecialNodes;
		}

		// Only the number of matches is used below.
		List<SpecialNode> foundNodes = new List<SpecialNode>();
		foreach (SpecialNode node in specialNodes)
		{
			// A node is skipped when no system influences it, when the influencing system belongs
			// to another empire, or when a type name is set and the definition name differs from
			// it.
			if(node.SystemWhichInfluences == null) continue;
			if (node.SystemWhichInfluences.Empire != empire) continue;
			if(!StaticString.IsNullOrEmpty(nodeName) && !node.SpecialNodeDefinition.Name.Equals(nodeName)) continue;

			foundNodes.Add(node);
		}
		// Both ends are inclusive. For example, with a minimum of 1 and a maximum of 3, three
		// matches succeed and four fail.
		if (foundNodes.Count >= minAmount
		    && foundNodes.Count <= maxAmount)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	}
}
