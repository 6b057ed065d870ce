/*
 * Exposes the current and maximum lifeforce transfer per turn.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IShipResourceTransferInfoProvider
{
    float MaximumLifeforceTransferPerTurn { get; }

    float LifeforceTransferPerTurn { get; }
}
