/*
 * Game-wide event that takes no empire through its base constructor; it only records which empire
 * was eliminated, fixed at construction.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireEliminated : GameEvent
{
    #region Constructors and Destructors

    public EventEmpireEliminated(Cyrotor.Unity.Game.Empire eliminatedEmpire)
    {
        this.EliminatedEmpire = eliminatedEmpire;
    }

    #endregion

    #region Public Properties

    public Cyrotor.Unity.Game.Empire EliminatedEmpire { get; private set; }

    #endregion
}
