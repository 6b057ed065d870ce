namespace Geometry2D
{
	/// <summary>
	/// A plane figure: point, vector, line, half-line, half-plane, segment, triangle, rectangle or
	/// circle.
	/// </summary>
	public interface IGeometric2D
	{
		bool IsValid { get; }
	}
}
