/*
 * Exposes an array of ship design definitions for information lists.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
public interface IShipDesignInfoListProvider
{
    ShipDesignDefinition[] ShipDesignDefinitions { get; }
}
