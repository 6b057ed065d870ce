/*
 * Exposes a current float value together with its minimum and maximum values.
 */
using Cyrotor.Unity.Simulation;
public interface IRatioProvider
{
  float MinValue { get; }

  float MaxValue { get; }

  float CurrentValue { get; }

}
