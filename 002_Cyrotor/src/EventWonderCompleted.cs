/*
 * Reports a finished wonder construction and passes the constructible to the base event as extra
 * data. The constructor asserts that it is a wonder, and the constructing empire can differ from
 * the receiving one.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventWonderCompleted : EmpireEvent, IEventConstructibleElement
{
	public EventWonderCompleted(Empire empire, Empire constructor,IndustryConstructibleElement constructible) : base(empire, constructor, new object[] { constructible })
	{
		Game.Assert(constructible.IsWonder, "Non-Wonder constructible construction sent through EventWonderConstructed");

		ConstructibleElement = constructible;
	}

	#region IEventConstructibleElement

	public ConstructibleElement ConstructibleElement
	{
		get;
		private set;
	}

	#endregion
}
