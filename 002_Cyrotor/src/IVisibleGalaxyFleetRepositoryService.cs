/*
 * Repository service contract for galaxy fleets: enumerable, exposed as a read-only collection,
 * and raising an event when that collection changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IVisibleGalaxyFleetRepositoryService : IService, IRepositoryService<GalaxyFleet>, IEnumerable<GalaxyFleet>
{
	event CollectionChangeEventHandler GalaxyFleetCollectionChanged;
	ReadOnlyCollection<GalaxyFleet> GalaxyFleets { get; }
}
