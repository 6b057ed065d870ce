/// <summary>
/// Exposes a single read-only NodePosition.
/// </summary>
public interface INodePositionProvider
{
	NodePosition NodePosition { get; }
}
