/// <summary>
/// The detail levels that a view level asks of a galaxy element (the planet's internal quality level).
/// </summary>
public static class HighQualityElementLevel
{
	public const int None = 0;

	public const int Level1 = 1;
}
