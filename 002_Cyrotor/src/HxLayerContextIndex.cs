/// <summary>
/// Layer context indexes 0 to 3: default, background, opaque and post-process.
/// </summary>
public enum HxLayerContextIndex
{
	Default,
	Background,
	Opaque,
	PostProcess
}
