/// <summary>
/// Garrison event narrowed to fleets; Fleet casts the stored Garrison with as, so it is null when
/// the garrison isn't a Fleet.
/// </summary>
public abstract class EventOnFleet : EventOnGarrison, IEventOnFleet
{
    public EventOnFleet(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire initiator, Fleet fleet) : base(empire, initiator, fleet)
    {
    }

    public EventOnFleet(Cyrotor.Unity.Game.Empire empire, Fleet fleet) : base(empire, fleet)
    {
    }

    public Fleet Fleet
    {
        get
        {
            return this.Garrison as Fleet;
        }
    }
}
