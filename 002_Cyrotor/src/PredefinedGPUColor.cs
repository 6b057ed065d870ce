/// <summary>
/// Four predefined colors numbered 0 to 3; Length equals 4, their count.
/// </summary>
public enum PredefinedGPUColor : int
{
	BlackTransparent,
	BlackOpaque,
	WhiteTransparent,
	WhiteOpaque,
	Length
}
