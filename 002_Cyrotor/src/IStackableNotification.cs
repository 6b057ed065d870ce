/*
 * Notification that tests whether a game event is related to it and can be cleared.
 */
using Cyrotor.Unity.Event;
public interface IStackableNotification
{
  bool IsRelated(GameEvent gameEvent);

  void Clear();
}
