/*
 * Game entity that pairs an empire and its simulation object with a stock location entity and that
 * location's own simulation object.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface ICostResolutionContext : IGameEntity
{
	Empire Empire { get; }
	SimulationObject SimulationObject { get; }
	IGameEntity StockLocation { get; }
	SimulationObject StockLocationSimulationObject { get; }
}
