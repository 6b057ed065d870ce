/// <summary>
/// The renderer contexts whose camera hooks the galaxy view's renderers register on: the galaxy
/// scene itself and the content drawn in it are both in the galaxy's context.
/// </summary>
public static class RenderingConstants
{
	public const int HookContextGalaxy = (int)RendererContextIndex.Galaxy;

	public const int HookContextGalaxyContent = (int)RendererContextIndex.Galaxy;
}
