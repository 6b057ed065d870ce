/*
 * A mutable record of a criticity: an intensity, a trend and the agent it came from. The
 * parameterless constructor and Reset both leave it at zero intensity, zero trend and no origin.
 */
namespace Cyrotor.Unity.AI.Amas
{
    public class Criticity : ICriticity
    {
        public Criticity()
        {
            this.Intensity = 0.0f;
            this.Trend = 0.0f;
            this.Origin = null;
        }

        public Criticity(Agent origineOfCriticity, float value, float trend)
        {
            this.Intensity = value;
            this.Trend = trend;
            this.Origin = origineOfCriticity;
        }

        public float Intensity { get; set; }

        public Agent Origin { get; set; }

        public float Trend { get; set; }

        public void Reset()
        {
            this.Origin = null;
            this.Intensity = 0.0f;
            this.Trend = 0.0f;
        }
    }
}
