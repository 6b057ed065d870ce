namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// Marks a rendering service that the graphics registry (<see cref="Services"/>) holds per
	/// renderer context.
	/// </summary>
	public interface IGraphicsService
	{
	}
}
