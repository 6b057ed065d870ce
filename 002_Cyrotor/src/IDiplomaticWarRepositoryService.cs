/*
 * Read side of the war repository, enumerable over war instances and looked up by GUID or by a
 * pair of opposing empires. It raises a collection-change event and a force-truce state-change
 * event. The TryGet methods return a bool with the war as an out value, while GetWarInstance
 * returns it directly.
 */
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IDiplomaticWarRepositoryService : IService, IRepositoryService<WarInstance>, System.Collections.Generic.IEnumerable<WarInstance>, System.Collections.IEnumerable
{
	event CollectionChangeEventHandler OnWarCollectionChange;
	event System.EventHandler<ForceTruceStateChangedEventArgs> OnForceTruceStateChanged;
	bool TryGetWarInstance(GameEntityGUID guid, out WarInstance warInstance);
	bool TryGetWarInstanceOpposingEmpires(Empire empire, Empire otherEmpire, out WarInstance warInstance);
	WarInstance GetWarInstance(GameEntityGUID guid);
}
