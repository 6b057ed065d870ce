/*
 * Exposes the empire, the instigating empire and the score provider reference name for a
 * score-related event.
 */
using Cyrotor.Unity.Framework;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using UnityEngine;
public interface IScoreProviderEvent
{
  Cyrotor.Unity.Game.Empire Empire{ get; }

  Cyrotor.Unity.Game.Empire Instigator{ get; }

  StaticString ScoreProviderReferenceName{ get; }
}
