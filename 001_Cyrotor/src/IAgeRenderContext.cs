/// <summary>
/// A render context records the id of the context before it.
/// </summary>
public interface IAgeRenderContext
{
	AgeRenderDataId PreviousContext { get; set; }
}
