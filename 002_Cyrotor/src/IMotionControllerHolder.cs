/// <summary>
/// Holds an encounter motion controller that callers update with a current time.
/// </summary>
public interface IMotionControllerHolder
{
	EncounterEntityMotionController MotionController { get; }

	void UpdateMotionController(double currentTime);
}
