/*
 * Read-only view of a garrison. It exposes a GUID, command points and an assigned Hero, current
 * and maximum values with regen percentages for health and manpower, and movement and action
 * points. It also gives military powers, fighter and bomber counts as floats, and cargo and
 * destination strings.
 */
using System.Collections.Generic;

public interface IGarrisonInfoProvider
{
    GameEntityGUID GUID { get; }
    float CommandPoints { get; }
    Hero AssignedHero { get; }
    float ExpeditionPower { get; }
    float Health { get; }
    float HealthRegenPercentage { get; }
    float MaximumHealth { get; }
    float Manpower { get; }
    float MaximumManpower { get; }
    float ManpowerRegenPercentage { get; }
    float MovementPoints { get; }
    float MaximumMovementPoints { get; }
    float OffensiveMilitaryPower { get; }
    float DefensiveMilitaryPower { get; }
    float ActionPoints { get; }

    float FighterUnitsCount { get; }

    float BomberUnitsCount { get; }
    string AutomatedFleetCargo { get; }

    string Destination { get; }

    /// <summary>
    /// includeHero defaults to false.
    /// </summary>
    IEnumerable<GuiShip> GetGuiShips(bool includeHero = false);
}
