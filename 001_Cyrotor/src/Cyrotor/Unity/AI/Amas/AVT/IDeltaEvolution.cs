/*
 * Each method maps the current delta to a grown or a shrunk delta.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IDeltaEvolution
	{
		double GetIncreasedDelta(double delta);
		double GetDecreasedDelta(double delta);
	}
}
