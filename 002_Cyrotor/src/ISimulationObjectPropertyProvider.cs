/*
 * Adds a property name to a simulation object provider.
 */
using Cyrotor;
public interface ISimulationObjectPropertyProvider : ISimulationObjectProvider
{
  StaticString PropertyName { get; }
}
