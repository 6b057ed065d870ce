/*
 * Contract for an object that holds a battle card. It exposes its EncounterEntity, flotilla
 * encounter GUID, position and rotation, scale, local Bounds, occlusion flags, active flag, three
 * visibility distances and Empire. It raises destruction, docking and property-change events.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.View;
using UnityEngine;

public interface IGuiBattleCardHolder
{
    event EventHandler DestructionComplete;

    event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;

    event EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs> SimulationPropertyChanged;

    EncounterEntity EncounterEntity { get; }

    GameEntityGUID FlotillaEncounterGUID { get; }

    Vector3 Position { get; }

    Quaternion Rotation { get; }

    float GuiBattleCardScaleFactor { get; }

    Bounds LocalBounds { get; }

    bool CheckOcclusionForGuiBattleCard { get; }

    bool CanOccludeOtherGuiBattleCards { get; }

    bool IsActive { get; }

    /// <summary>
    /// The minimum, maximum and simplified visibility distances are three separate float
    /// properties.
    /// </summary>
    float VisibilityDistanceMin { get; }

    float VisibilityDistanceMax { get; }

    float VisibilityDistanceSimplified { get; }

    Empire Empire { get; }

    /// <summary>
    /// Receives the docked flag, a role, the other holder, an initial dock position and a match
    /// GUID in one call.
    /// </summary>
    void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID);
}
