/// <summary>
/// Empire-provided source of vision with active and dirty flags and a range.
/// </summary>
public interface IVisionEntity : IEmpireProvider
{
	bool VisionActive { get; set; }
	bool VisionDirty { get; set; }
	float VisionRange { get; }
}
