/*
 * Gives a criticity a settable origin agent, a float intensity and a float trend, and declares
 * Reset.
 */
namespace Cyrotor.Unity.AI.Amas
{
	public interface ICriticity
	{
		Agent Origin { get; set; }
		float Intensity { get; set; }
		float Trend { get; set; }
		void Reset();
	}
}
