/// <summary>
/// A render technique with debug data, shader variant name and hook: init, clear, render.
/// </summary>
public interface IAgeRenderTechnique
{
	AgeTechniqueDebug Debug { get; }

	string ShaderVariantName { get; }

	AgeRenderHook RenderHook { get; }

	void Init();

	void Clear();

	void Render(AgeCommandBuffer commandBuffer);
}
