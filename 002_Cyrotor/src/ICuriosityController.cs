/*
 * Game entity holding curiosities, exposed as a read-only collection, with a change event, a count
 * property and a count method. Curiosities are added from a GUID, a definition and an empire
 * count, with an optional effect that defaults to null, and removed by reference. It also reports
 * its star system node and its simulation contexts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface ICuriosityController : IGameEntity
{
	event EventHandler<CollectionChangeEventArgs> CuriosityCollectionChanged;
	int CuriosityCount { get; }
	ReadOnlyCollection<Curiosity> Curiosities { get; }
	string LocalizedName { get; }
	SimulationObject SimulationObject { get; }
	int GetCuriosityCount();
	Curiosity AddCuriosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect effect = null);
	void RemoveCuriosity(Curiosity curiosity);
	StarSystemNode GetNode();
	IEnumerable<SimulationObject> GetContexts();
}
