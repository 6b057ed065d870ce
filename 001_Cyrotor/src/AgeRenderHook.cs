/// <summary>
/// The camera event a render technique draws on.
/// </summary>
public enum AgeRenderHook
{
	OnCameraPreCull,
	OnCameraPostRender,
}
