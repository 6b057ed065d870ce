/// <summary>
/// What a clean pass releases; Recursive passes the clean down to the children.
/// </summary>
[System.Flags]
public enum AgeCleanFlags
{
	None = 0,
	InitState = 1,
	AssetData = 2,
	RenderData = 4,
	CacheData = 8,
	Recursive = 16,
	All = InitState | AssetData | RenderData | CacheData,
	AllRecursive = All | Recursive,

	// Flags the game's windows and effects pass on to their own clean.
	CleanComponent = 32,
	CleanVariables = 64,
	Light = 128,
	Flag3 = 256,
}

public static class AgeCleanFlagsExtensions
{
	public static bool HasCleanFlag(this AgeCleanFlags inputFlags, AgeCleanFlags constFlags)
	{
		return AgeRenderingUtils.HasCleanFlag(inputFlags, constFlags);
	}
}
