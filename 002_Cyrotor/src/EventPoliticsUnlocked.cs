/*
 * Politics event for an unlock; ToString formats the politics definition using that type's own
 * string form.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPoliticsUnlocked : EventOnPolitics
{
    public EventPoliticsUnlocked(Cyrotor.Unity.Game.Empire empire, PoliticsDefinition politics)
        : base(empire, politics)
    {
    }

    public override string ToString()
    {
        return string.Format("Politics '{0}' unlocked.", this.Politics);
    }
}
