/*
 * Declares one method that returns a quest outcome description as text.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
public interface IQuestOutcomeProvider
{
    string GetOutcomeDescription();
}
