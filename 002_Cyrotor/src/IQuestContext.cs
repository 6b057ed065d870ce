/*
 * Context a quest runs in: its definition, participant empires, teams and instance ID, with a
 * settable current step, objective set index and team. It finds teams by name and participants and
 * quests by empire index, accepts pushed instructions and orders, refreshes interpreted variables,
 * and builds an interpreter context from a simulation object. IQuestExecutionContext and
 * IQuestInitializationContext extend it.
 */
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public interface IQuestContext
{
	QuestDefinition QuestDefinition { get; }

	Empire[] Participants { get; }

	ReadOnlyCollection<QuestTeam> Teams { get; }

	StaticString CurrentStepName { get; set; }

	int CurrentObjectiveSetIndex { get; set; }

	QuestTeam CurrentTeam { get; set; }

	ulong QuestInstanceID { get; }

	QuestTeam GetTeamByName(StaticString teamName);

	Empire GetParticipant(int empireIndex);

	Quest GetQuestByEmpire(int empireIndex);

	void PushInstruction(QuestInstruction questInstruction);

	void PushOrder(Cyrotor.Unity.Game.Orders.Order order);

	bool RefreshInterpretedVariable(QuestVariable variable);

	InterpreterContext BuildInterpreterContext(SimulationObject contextSimulationObject);
}
