/*
 * Records one empire seeing another, together with the entity with vision that saw it. The seeing
 * empire goes to the base as its first argument and the seen empire as its second. The two named
 * properties read them back through the inherited Empire and Instigator, so they depend on that
 * argument order.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireMet : EmpireEvent
{
    #region Constructors and Destructors

    public EventEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness)
        : base(empireWhoSaw, empireWhoHasBeenSeen)
    {
        this.Witness = witness;
    }

    #endregion

    #region Public Properties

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
