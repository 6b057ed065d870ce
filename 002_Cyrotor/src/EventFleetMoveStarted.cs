/*
 * Fleet event marking the start of a move, carrying the GalaxyPath passed in at construction.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventFleetMoveStarted : EventOnFleet
{
    #region Constructors and Destructors

    public EventFleetMoveStarted(Empire empire, Fleet fleet, GalaxyPath path)
        : base(empire,  fleet)
    {
        this.Path = path;
    }

    #endregion

    #region Public Properties

    public GalaxyPath Path { get; private set; }

    #endregion
}
