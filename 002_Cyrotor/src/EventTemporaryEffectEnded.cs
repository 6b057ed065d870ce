/*
 * Event for a temporary effect that has ended; its text names the effect's definition.
 */
using Cyrotor.Unity.Game;

public class EventTemporaryEffectEnded : EventTemporaryEffect
{
  public EventTemporaryEffectEnded(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect)
    : base(empire, effect)
  {
  }

  public override string ToString()
  {
    return string.Format("Effect '{0}' ended.", this.Effect.Definition.Name);
  }
}
