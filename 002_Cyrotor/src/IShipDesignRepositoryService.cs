/*
 * Declares a ship design repository with lookups by GUID and by name, a read-only collection of
 * values, visible designs returned as constructibles, and a change event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
public interface IShipDesignRepositoryService : IService, IRepositoryService<ShipDesign>, IEnumerable<ShipDesign>, IEnumerable
{
  event System.EventHandler<ShipDesignRepositoryChangeEventArgs> ShipDesignRepositoryChange;

  bool TryGetValue(GameEntityGUID guid, out ShipDesign shipDesign);

  bool TryGetValue(StaticString designName, out ShipDesign shipDesign);

  System.Collections.ObjectModel.ReadOnlyCollection<ShipDesign> GetValues();

  List<IConstructible> GetVisibleDesigns();

  /// <summary>
  /// Tells the repository that the usage count of a design has gone down.
  /// </summary>
  void NotifyShipDesignUsageCountDecreased(ShipDesign shipDesign);
}
