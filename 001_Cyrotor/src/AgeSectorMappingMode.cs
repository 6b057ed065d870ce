/// <summary>
/// Two sector mapping modes, GLOBAL_BOX and TEXTURE_CORNER, numbered 0 and 1.
/// </summary>
public enum AgeSectorMappingMode
{
	GLOBAL_BOX,
	TEXTURE_CORNER,
}
