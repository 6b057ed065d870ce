/*
 * Exposes a single ship design through a read-only property.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
public interface IShipDesignProvider
{
  ShipDesign ShipDesign { get; }
}
