/// <summary>
/// Reports the space roots and whether they are being unrooted.
/// </summary>
public interface INodeRootsProvider
{
	bool IsBeingUnrooted { get; }

	SpaceRoots Roots { get; }
}
