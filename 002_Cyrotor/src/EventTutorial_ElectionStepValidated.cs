/*
 * Empire event carrying the number of the validated election step.
 */
using Cyrotor.Unity.Event;

public class EventTutorial_ElectionStepValidated : EmpireEvent
{
	public EventTutorial_ElectionStepValidated(Empire empire, int stepNumber) : base(empire)
	{
		StepNumber = stepNumber;
	}

	public int StepNumber { get; private set; }
}
