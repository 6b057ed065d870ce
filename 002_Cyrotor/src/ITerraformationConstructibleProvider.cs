/*
 * Exposes a terraformation definition, a planet type and a list of gameplay types. It returns
 * delta strings for a simulation property and for population in a given context.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
public interface ITerraformationConstructibleProvider
{
  PlanetTerraformationDefinition TerraformationConstructible { get; }

  StaticString PlanetType { get; }

  List<StaticString> PlanetGameplayTypes { get; }

  string GetFidsiDelta(SimulationObject context, GuiSimulationProperty simulationProperty);

  string GetPopulationDelta(SimulationObject context);
}
