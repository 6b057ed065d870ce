/*
 * Repository service contract for galaxy hangars: enumerable, exposed as a read-only collection,
 * and raising an event whenever that collection changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IVisibleGalaxyHangarRepositoryService : IService, IRepositoryService<GalaxyHangar>, IEnumerable<GalaxyHangar>
{
	event CollectionChangeEventHandler GalaxyHangarCollectionChanged;
	ReadOnlyCollection<GalaxyHangar> GalaxyHangars { get; }
}
