/*
 * Service that stores garrisons as a repository, can be enumerated, exposes them as a read-only
 * collection and raises an event when that collection changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IGuiSelectedGarrisonsRepositoryService : IService, IRepositoryService<Garrison>, IEnumerable<Garrison>, IEnumerable
{
	event CollectionChangeEventHandler GarrisonCollectionChanged;

	ReadOnlyCollection<Garrison> Garrisons { get; }
}
