/*
 * Law activation event marked as forced. It adds no data and only changes ToString to name the law
 * from the inherited LawDefinition.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventForcedLawActivated : EventLawActivated
{
    #region Constructors and Destructors

	public EventForcedLawActivated(Cyrotor.Unity.Game.Empire empire, LawDefinition lawDefinition)
        : base(empire, lawDefinition)
    {
    }
    #endregion

	#region Public Methods
	public override string ToString()
	{
		return string.Format("Forced law '{0}' activated.", this.LawDefinition.Name);
	}
	#endregion
}
