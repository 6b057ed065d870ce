/*
 * Records a war's end from one empire's side: the opposing empire, plus each side's war exhaustion
 * as passed.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventWarEnd : EmpireEvent
{
	public EventWarEnd(Empire empire, Empire otherEmpire, float myWarExhaust, float otherWarExhaust) : base(empire)
	{
		OtherEmpire = otherEmpire;
		MyWarExhaust = myWarExhaust;
		OtherWarExhaust = otherWarExhaust;
	}

	public Empire OtherEmpire { get; private set; }
	public float MyWarExhaust { get; private set; }
	public float OtherWarExhaust { get; private set; }
}
