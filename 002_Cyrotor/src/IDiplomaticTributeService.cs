/*
 * Service for diplomatic tributes that raises a collection-change event. A tribute starts from a
 * ready instance, or from the providing and receiving empires, a resource name, a total amount, a
 * total duration and a source. Tributes can be enumerated all at once or by predicate. It also
 * reports a status duration as seen by a watcher empire about an inspected one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IDiplomaticTributeService : IService
{
	event CollectionChangeEventHandler OnTributeCollectionChange;
	void StartNewDiplomaticTribute(DiplomaticTribute diplomaticTribute);
	void StartNewDiplomaticTribute(Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float resourceAmountTotal, int totalDuration, DiplomaticTribute.Source source);
	IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes();
	IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes(Predicate<DiplomaticTribute> predicate);
	int GetCurrentStatusDuration(Empire watcher, Empire inspected);
}
