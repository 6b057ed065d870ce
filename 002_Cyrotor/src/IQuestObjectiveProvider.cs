/*
 * Declares how a quest objective is checked for availability, read as a QuestState, and set up on
 * an AgePrimitiveLabel.
 */
using Cyrotor;
using UnityEngine;
public interface IQuestObjectiveProvider
{
  bool IsObjectiveAvailable { get; }
  QuestState GetCurrentObjectiveState();
  void SetupCurrentObjective(AgePrimitiveLabel label);
}
