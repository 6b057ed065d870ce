/*
 * Defines a handler that holds a list of garrisons and a selected subset, raises a
 * collection-change event for the selection, and offers fleet creation with or without a hero,
 * scrapping, selling and drag tracking for ship items.
 */
using System.Collections.Generic;
using System.ComponentModel;

public interface IGuiGarrisonsHandler
{
	event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

	List<Garrison> Garrisons { get; }

	List<Garrison> SelectedGarrisons { get; }

	void AddGarrison(Garrison garrison);

	void RemoveGarrison(Garrison garrison);

	void SelectGarrison(Garrison garrison);

	void UnselectGarrison(Garrison garrison);

	void SelectGarrisonRadioMode(Garrison garrison);

	void CreateFleet(List<Ship> ships);

	void CreateFleet(List<Ship> ships, Hero hero);

	void ScrapShips(List<Ship> ships);

	void SellShips(List<Ship> ships);

	void OnDragStarted(ShipItem shipItemDragInitiator);

	void OnDragCompleted();

	bool IsDragInProgress();
}
