/*
 * Exposes the rebellion value, the available suppression actions, rebellion progress per turn and
 * the rebellion trigger value.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IRebellionProvider
{
  float RebellionValue { get; }

  RebellionSuppressionAction[] RebellionSuppressionActions { get; }

  float GetRebellionProgressPerTurn();

  float GetRebellionTriggerValue();
}
