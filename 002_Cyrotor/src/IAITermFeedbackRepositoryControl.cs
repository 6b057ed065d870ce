/*
 * Control side of the AI term feedback repository; it processes an order carrying AI diplomacy
 * term feedback.
 */
using Cyrotor.Unity.Framework;
public interface IAITermFeedbackRepositoryControl : IService
{
	void Process(OrderUpdateAIDiplomacyTermFeedback order);
}
