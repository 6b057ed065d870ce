/*
 * Service contract for the AI layer. It exposes the current AI state and flags for synchronization
 * and reloading, and it raises an event when a player's AI execution mode changes. It also offers
 * commands to finish the turn, save into an archive job asynchronously, unload or reload the AI,
 * and evaluate gains, quest gains and law upkeep. The execution mode is queried per empire by
 * integer index.
 */
using System;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.AI.Common.IO;
using Cyrotor.Unity.Framework;
public interface IAIService : IService
{
	event EventHandler<AIPlayerExecutionModeChangedEventArgs> AIPlayerExecutionModeChanged;

	AIState CurrentState { get; }

	bool IsAISynchronizationFinished { get; }

	bool IsAICurrentlyReloading { get; }

	void AskToFinishTheTurn();

	void SaveInArchiveAsync(IArchiveJobData archiveJobData);

	void UnloadCurrentAI();

	void Reload();

	/// <summary>
	/// The existing snapshot is optional and defaults to null; any object can be evaluated, and the
	/// result comes back as a GainsSnapshot.
	/// </summary>
	GainsSnapshot ComputeGains(object elementToEvaluate, GainsSnapshot gains = null);

	GainsSnapshot ComputeQuestGains(QuestActionDescription elementToEvaluate);

	float ComputeLawUpkeep(LawDefinition lawDefinition);

	AIPlayerExecutionMode GetAIPlayerExecutionMode(int empireIndex);

	/// <summary>
	/// Locking and unlocking the current AI state are separate calls with no arguments or return
	/// value.
	/// </summary>
	void LockAICurrentState();

	void UnlockAICurrentState();

	void ChangeAIClientState(AIClientState newState);

	void TestOnly_PostToAI(Message message);
}
