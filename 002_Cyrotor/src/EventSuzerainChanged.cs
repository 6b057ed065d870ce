/*
 * Empire event recording that a minor empire changed suzerain. Only the empire goes to the base;
 * the previous owner, new owner and minor empire are stored as given.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventSuzerainChanged : EmpireEvent
{
	public EventSuzerainChanged(Empire empire, Empire previousOwner, Empire newOwner, MinorEmpire minorEmpire) : base(empire)
	{
		this.PreviousOwner = previousOwner;
		this.NewOwner = newOwner;
		this.MinorEmpire = minorEmpire;
	}

	public Empire PreviousOwner
	{
		get;
		private set;
	}

	public Empire NewOwner
	{
		get;
		private set;
	}

	public MinorEmpire MinorEmpire
	{
		get;
		private set;
	}
}
