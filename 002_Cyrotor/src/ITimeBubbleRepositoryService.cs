/*
 * Service that registers and unregisters time bubbles and raises a collection change event. It
 * looks bubbles up by node position alone or by node position and empire.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ITimeBubbleRepositoryService : IService
{
  event System.EventHandler<System.ComponentModel.CollectionChangeEventArgs> TimeBubblesCollectionChange;

  void Register(TimeBubble timeBubble);

  void Unregister(TimeBubble timeBubble);

  TimeBubble GetValue(NodePosition position, Empire empire);

  IEnumerable<TimeBubble> GetTimeBubbles(NodePosition position);
}
