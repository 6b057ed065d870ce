/*
 * Base empire event that carries the temporary effect it concerns; the started and ended events
 * derive from it.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventTemporaryEffect : EmpireEvent
{
  public TemporaryEffect Effect { get; private set; }

  protected EventTemporaryEffect(Cyrotor.Unity.Game.Empire empire, TemporaryEffect effect)
    : base(empire, new object[0])
  {
    this.Effect = effect;
  }
}
