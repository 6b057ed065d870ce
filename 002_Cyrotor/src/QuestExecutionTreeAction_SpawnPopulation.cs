/*
 * Quest action that moves an amount of population of a given affinity onto a star system of an
 * empire. Initialize binds all four arguments, which are required, to quest variables. ApplyAction
 * reads them, logs each one it cannot use, and posts an OrderTransferPopulationOnSystem through
 * the empire's server controller only when all of them are usable. It returns Success even when
 * nothing is ordered.
 */
using System;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_SpawnPopulation : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
	public QuestInputArgument System { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Input_Amount")]
	public QuestInputArgument Amount { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Input_PopulationAffinity")]
	public QuestInputArgument PopulationAffinity { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
		this.Amount = serializer.SerializeElement<QuestInputArgument>("Amount", this.Amount);
		// The affinity is serialized under the key "AffinityName", not "PopulationAffinity".
		this.PopulationAffinity = serializer.SerializeElement<QuestInputArgument>("AffinityName", this.PopulationAffinity);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// None of the four arguments has a null check, and all four must bind for Initialize to
		// succeed.
		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
		this.Amount = new QuestInputArgument(this.Amount.VarName, context.RetrieveQuestVariableByName(this.Amount.VarName));
		this.PopulationAffinity = new QuestInputArgument(this.PopulationAffinity.VarName, context.RetrieveQuestVariableByName(this.PopulationAffinity.VarName));
		return this.Empire.IsValid && this.System.IsValid && this.Amount.IsValid && this.PopulationAffinity.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		if (!this.Empire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		StarSystemNode starSystemNode;
		if (!this.System.TryGetValue<StarSystemNode>(out starSystemNode))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		int populationAmount;
		// A zero or negative amount is logged as invalid, just like an unreadable one. The check
		// below then keeps it from ordering anything.
		if (!this.Amount.TryGetValue<int>(out populationAmount) || populationAmount <= 0)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid amount !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		string affinityName;
		if (!this.PopulationAffinity.TryGetValue<string>(out affinityName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid population affinity !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// All four values must be usable before the empire's own colonized system is looked up.
		if (empire != null && starSystemNode != null && affinityName != null && populationAmount > 0)
		{
			// The star system node is mapped, through DepartmentOfTheInterior, to the empire's
			// colonized system at the same node position.
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior != null)
			{
				ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(starSystemNode.NodePosition, false);
				// If the empire has no colonized system at that position, nothing is ordered and
				// no error is logged.
				if (starSystem != null)
				{
					Order order = new OrderTransferPopulationOnSystem(empire.Index, starSystem.GUID, affinityName, populationAmount);
					empire.PlayerControllers.Server.PostOrder(order);
				}
			}
		}
		return QuestExecutionState.Success;
	}
}
