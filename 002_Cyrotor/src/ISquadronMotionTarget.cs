/// <summary>
/// Encounter entity with a position at a given time, exposing its motion follower and a settable
/// owned meta formation.
/// </summary>
public interface ISquadronMotionTarget : IEncounterEntityWithPositionAtTime
{
    EncounterEntityMotionFollower MotionFollower
    {
        get;
    }

    SquadronMetaFormation OwnedMetaFormation
    {
        get;
        set;
    }
}
