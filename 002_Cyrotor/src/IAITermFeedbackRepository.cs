/*
 * Service holding AI diplomacy term feedback per pair of empires, looked up by human and AI empire
 * index in Try form, with an event when a feedback collection is added.
 */
using System;
using Cyrotor.Unity.Framework;
public interface IAITermFeedbackRepository : IService
{
	event EventHandler AITermFeedbackCollectionAdded;

	bool TryGetAITermFeedbacks(int humanEmpire, int aiEmpire, out AITermFeedbackCollection feedbacks);
}
