/*
 * Combines the population event and event definition providers with the Population that the event
 * targets.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public interface ITargetedPopulationEventProvider :
IPopulationEventProvider, IPopulationEventDefinitionProvider
{
  Population Population
  {
    get;
  }
}
