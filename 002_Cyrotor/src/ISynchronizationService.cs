/*
 * Service exposing a synchronization state change event and a notify method that takes the same
 * sender and argument types as that event.
 */
using System;
using Cyrotor.Unity.Framework;
public interface ISynchronizationService : IService
{
  event System.EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

  void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e);
}
