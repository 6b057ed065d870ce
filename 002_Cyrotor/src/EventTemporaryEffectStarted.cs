/*
 * Event for a temporary effect that has started; its text names the definition and its duration
 * scaled by the empire's game speed.
 */
using Cyrotor.Unity.Game;

public class EventTemporaryEffectStarted : EventTemporaryEffect
{
  public EventTemporaryEffectStarted(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect)
    : base(empire, effect)
  {
  }

  public override string ToString()
  {
    return string.Format("Effect '{0}' started.\nIt will last for {1} turn(s).", this.Effect.Definition.Name, this.Effect.Definition.GetDuration(this.Empire as Empire));
  }
}
