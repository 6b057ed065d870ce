/*
 * Exposes a status string through a single read-only property.
 */
using Cyrotor.Unity.Simulation;
public interface IStatusProvider
{
  string Status{ get; }
}
