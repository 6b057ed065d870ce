/*
 * Repository service contract for docking-slot cursor targets. It is enumerable, exposes the slots
 * as a read-only collection, raises a collection-change event, accepts position-change
 * notifications and looks up slots by fleet or hangar.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IVisibleDockingSlotRepositoryService : IService, IRepositoryService<DockingSlotCursorTarget>, IEnumerable<DockingSlotCursorTarget>
{
	event CollectionChangeEventHandler DockingSlotCollectionChanged;
	ReadOnlyCollection<DockingSlotCursorTarget> DockingSlots { get; }
	void NotifyPositionChanged(DockingSlotCursorTarget instance);
	DockingSlotCursorTarget GetDockingSlotWithFleet(Fleet fleet);
	DockingSlotCursorTarget GetDockingSlotWithHangar(Hangar hangar);
}
