/*
 * Container that provides an empire, exposes its GalaxyGarrison items, raises a collection-change
 * event, and links to another container of the same interface.
 */
using System.Collections.Generic;
using System.ComponentModel;

public interface IGalaxyGarrisonContainer : IEmpireProvider
{
    event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;

    IEnumerable<GalaxyGarrison> GalaxyGarrisons { get; }

    IGalaxyGarrisonContainer LinkedContainer { get; }
}
