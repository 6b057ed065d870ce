/*
 * Carries, beside the empire passed to the base, an attacker and a victim empire; both are set
 * once in the constructor and are read-only afterwards.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireCancelledAttackRestriction : EmpireEvent
{
    #region Constructors and Destructors

    public EventEmpireCancelledAttackRestriction(Empire empire, Empire attacker, Empire victim)
        : base(empire)
    {
        this.Attacker = attacker;
        this.Victim = victim;
    }

    #endregion

    #region Public Properties

    public Empire Attacker { get; private set; }

    public Empire Victim { get; private set; }

    #endregion
}
