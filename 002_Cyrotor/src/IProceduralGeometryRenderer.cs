/// <summary>
/// Exposes three parameterless calls without results: Open, CloseAndRender and Release.
/// </summary>
public interface IProceduralGeometryRenderer
{
	void Open();

	void CloseAndRender();

	void Release();
}
