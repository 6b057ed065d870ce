/// <summary>
/// Settable vision range and fog-of-war radius for a vision entity controller.
/// </summary>
public interface IVisionEntityController
{
	float VisionRange { get; set; }
	float FogOfWarRadius { get; set; }
}
