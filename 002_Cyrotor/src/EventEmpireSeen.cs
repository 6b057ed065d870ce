/*
 * Like the met event, this records a sighting, but it also names the entity that was seen. The
 * seeing and seen empires go to the base as its first and second arguments, with null as the
 * third, and are read back through Empire and Instigator.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireSeen : EmpireEvent
{
    #region Constructors and Destructors

    public EventEmpireSeen(Cyrotor.Unity.Game.Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntity entityWhoWasSeen, IGameEntityWithVision witness)
        : base(empireWhoSaw, empireWhoHasBeenSeen, null)
    {
        this.Entity = entityWhoWasSeen;
        this.Witness = witness;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The entity that was spotted, as opposed to Witness, which is the entity whose vision did the
    /// spotting.
    /// </summary>
    public IGameEntity Entity { get; private set; }

    public Cyrotor.Unity.Game.Empire EmpireWhoHasBeenSeen
    {
        get
        {
            return this.Instigator;
        }
    }

    public Cyrotor.Unity.Game.Empire EmpireWhoSaw
    {
        get
        {
            return this.Empire;
        }
    }

    public IGameEntityWithVision Witness { get; private set; }

    #endregion
}
