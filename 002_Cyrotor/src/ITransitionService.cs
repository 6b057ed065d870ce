/*
 * Registers transition handlers keyed by two galaxy view level types, unregisters by subscriber
 * object and accepts change notifications.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
public interface ITransitionService : IService
{
  void RegisterTransitionHandler<T, U>(TransitionHandler handler) where T : GalaxyViewLevel where U : GalaxyViewLevel;

  void Unregister(object subscriber);

  void NotifyChange(GalaxyViewLevelTransitionChangeEventArgs e);
}
