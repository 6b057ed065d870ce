/*
 * A delta evolution that exposes its increase factor and its decrease factor as read-only doubles.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IGeometricDeltaEvolution : IDeltaEvolution
	{
		double IncreaseFactor { get; }
		double DecreaseFactor { get; }
	}
}
