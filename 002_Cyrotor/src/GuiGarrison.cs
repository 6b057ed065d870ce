/*
 * Wraps a simulation Garrison for the GUI and exposes totals and averages built from the
 * simulation properties of each ship in ShipsIncludingHero. These are recomputed on every read,
 * except the fighter and bomber counts, which are computed once and cached. Fleet-only values
 * depend on the constructor's cast to Fleet, exposed through IsFleet, and fall back to 0 or
 * infinity for other garrisons. GetRangeEfficiencies merges each ship's per-range efficiencies
 * into an average weighted by offensive military power. It uses static scratch collections that
 * every instance shares.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class GuiGarrison : GuiWrapper, IGarrisonInfoProvider, IMilitaryPowerBalanceProvider, IRangeEfficiencyProvider
{
    #region Fields

    /// <summary>
    /// Static scratch list of the range keys seen during the current GetRangeEfficiencies call. It
    /// is shared by all instances and cleared at the start of each call.
    /// </summary>
    private static List<StaticString> rangeNames = new List<StaticString>();

    /// <summary>
    /// Static per-range sum of ship offensive power, which GetRangeEfficiencies uses as the divisor
    /// for its weighted average.
    /// </summary>
    private static Dictionary<StaticString, float> rangeEfficienciesMaxima = new Dictionary<StaticString, float>();

    /// <summary>
    /// A value of -1 marks "not computed yet". FighterUnitsCount fills it on first read and keeps
    /// it for the life of the instance.
    /// </summary>
    private float fighterCount = -1;

    /// <summary>
    /// Same -1 sentinel scheme as fighterCount, used by BomberUnitsCount.
    /// </summary>
    private float bomberCount = -1;

    #endregion

    #region Constructors and Destructors

    public GuiGarrison(Garrison garrison)
        : base(garrison.Name)
    {
        Garrison = garrison;
        // Stays null when the garrison is not a Fleet. IsFleet and every fleet-only property test
        // this value.
        Fleet = Garrison as Fleet;
    }

    #endregion

    #region Public Properties

    public Garrison Garrison { get; private set; }

    public Fleet Fleet { get; private set; }

    public virtual GameEntityGUID GUID
    {
        get { return Garrison != null ? Garrison.GUID : GameEntityGUID.Zero; }
    }

    public virtual Empire DisplayedEmpire
    {
        // The player's own garrisons show their real empire. Any other garrison shows
        // Garrison.DisplayedEmpire, which may differ from its real Empire.
        get { return Garrison != null ? (Garrison.Empire == Gui.PlayerEmpire ? Gui.PlayerEmpire : Garrison.DisplayedEmpire) : null; }
    }

    public virtual Empire Empire
    {
        get { return Garrison != null ? Garrison.Empire : null; }
    }

    public override Color Color
    {
        // Falls back to white when no displayed empire is available, for example when Garrison is
        // null.
        get { return DisplayedEmpire != null ? DisplayedEmpire.Color : Color.white; }
    }

    public override string TooltipClass
    {
        get { return "Garrison"; }
    }

    public virtual Hero AssignedHero
    {
        get { return Fleet != null ? Fleet.AssignedHero : null; }
    }

    public virtual float ExpeditionPower
    {
        get
        {
            if (IsFleet)
            {
                return Fleet.ExpeditionPower;
            }

            return 0;
        }
    }

    public virtual float CommandPoints
    {
        get { return Garrison.CommandPoints; }
    }

    public float Upkeep
    {
        get
        {
            if (IsFleet)
            {
                float moneyValue = this.Fleet.GetPropertyValue(SimulationProperties.Garrison.GarrisonMoneyUpkeep);
                return moneyValue;
            }

            return 0;
        }
    }



    public string LocalizedName
    {
        get { return Garrison.LocalizedName; }
    }

    public float MaximumCommandPoints
    {
        // Garrisons that are not fleets report positive infinity, so "used vs maximum" comparisons
        // against this value never cap them.
        get { return IsFleet ? Garrison.MaximumCommandPoints : float.PositiveInfinity; }
    }

    public float MovementPoints
    {
        get { return IsFleet ? Fleet.CurrentMovementPoints : 0; }
    }

    public float MaximumMovementPoints
    {
        get { return IsFleet ? Garrison.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) : 0; }
    }

    public float Health
    {
        get { return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.Health)); }
    }

    public float MaximumHealth
    {
        get { return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.MaximumHealth)); }
    }

    public float HealthRegenPercentage
    {
        // Adds each ship's regeneration per turn (ratio × max health + flat amount) and divides by
        // total max health. Example: a single ship with max 200, ratio 0.1 and flat 5 gives (20 +
        // 5) / 200 = 0.125. Returns 0 when max health is 0.
        get { return MaximumHealth > 0 ? Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + (element.HealthRegenerationRatio * element.GetPropertyValue(SimulationProperties.Ship.MaximumHealth)) + element.FlatHealthRegeneration) / MaximumHealth : 0; }
    }

    public float Manpower
    {
        get { return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock)); }
    }

    public float MaximumManpower
    {
        get { return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower)); }
    }

    public float ManpowerRegenPercentage
    {
        // Sums each ship's net manpower change and divides by total maximum manpower, or returns 0
        // when that maximum is 0, to avoid dividing by zero.
        get { return MaximumManpower > 0 ? Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.NetShipManpower)) / MaximumManpower : 0; }
    }

    public float OffensiveMilitaryPower
    {
        get
        {
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower));
        }
    }

    public float DefensiveMilitaryPower
    {
        get
        {
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower));
        }
    }

    public float KineticPower
    {
        get
        {
            // Reads damage from the ship's design template (ShipDesign.Ship), not from the live
            // ship instance. The missile, laser and beam totals below do the same.
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic));
        }
    }

    public float MissilePower
    {
        get
        {
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile));
        }
    }

    public float LaserPower
    {
        get
        {
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser));
        }
    }

    public float BeamPower
    {
        get
        {
            return Garrison.ShipsIncludingHero.Aggregate(0f, (current, element) => current + element.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam));
        }
    }

    /// <summary>
    /// Averages, over all ships, the share absorption / (absorption + weakness). Example: one ship
    /// with 3 and 1 and one with 1 and 1 gives (0.75 + 0.5) / 2 = 0.625. A ship whose sum is 0 or
    /// less adds 0 but is still counted.
    /// </summary>
    public float PlatingAbsorption
    {
        get
        {
            float platingAbsorptionSum = 0.0f;
            int shipCount = 0;

            foreach (Ship ship in Garrison.ShipsIncludingHero)
            {
                var absorption = ship.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
                var weakness = ship.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
                if (absorption + weakness > 0)
                    platingAbsorptionSum += absorption / (absorption + weakness);
                ++shipCount;
            }
            return shipCount > 0 ? platingAbsorptionSum / shipCount : 0;
        }
    }

    /// <summary>
    /// Computed the same way as PlatingAbsorption, with shield absorption set against the hull
    /// weakness value. Returns 0 when there are no ships.
    /// </summary>
    public float ShieldAbsorption
    {
        get
        {
            float shieldAbsorptionSum = 0.0f;
            int shipCount = 0;

            foreach (Ship ship in Garrison.ShipsIncludingHero)
            {
                var absorption = ship.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
                var weakness = ship.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
                if (absorption + weakness > 0)
                    shieldAbsorptionSum += absorption / (absorption + weakness);
                ++shipCount;
            }
            return shipCount > 0 ? shieldAbsorptionSum / shipCount : 0;
        }
    }

    public float ActionPoints
    {
        get { return Garrison.GetPropertyValue(SimulationProperties.Garrison.ActionPointStock); }
    }

    public float FighterUnitsCount
    {
        get
        {
            // Computed only on the first read. Later changes to the ships are not reflected,
            // because nothing shown resets the sentinel.
            if (this.fighterCount < 0)
            {
                this.fighterCount = 0;
                // Passing true includes the hero ship, so its fighters are counted as well.
                foreach (var ship in this.GetGuiShips(true))
                {
                    this.fighterCount += ship.FighterUnitsCount;
                }
            }

            return this.fighterCount;
        }
    }

    public float BomberUnitsCount
    {
        get
        {
            if (this.bomberCount < 0)
            {
                this.bomberCount = 0;
                foreach (var ship in this.GetGuiShips(true))
                {
                    this.bomberCount += ship.BomberUnitsCount;
                }
            }

            return this.bomberCount;
        }
    }

    public string AutomatedFleetCargo
    {
        get
        {
            // Returns text only for automated fleets. The growth stock and the population counts
            // per affinity are joined into a single display string.
            if (this.Fleet.IsAutomated)
            {
                string growthIcon = string.Empty;
                float automatedShipGrowthStock = this.Fleet.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
                if (automatedShipGrowthStock > 0)
                {
                    growthIcon = string.Format("{0}[foodColored]", automatedShipGrowthStock.ToString(0));
                }

                var popTypesCounts = new Dictionary<StaticString, int>();
                foreach (var ship in this.Fleet.ShipsIncludingHero)
                {
                    for (int i = 0; i < ship.PopulationOnBoard.Length; ++i)
                    {
                        var popOnBoard = ship.PopulationOnBoard[i];
                        // Population entries are merged by affinity across all ships. For example,
                        // counts 2 and 1 of the same affinity become one entry showing 3.
                        if (!popTypesCounts.ContainsKey(popOnBoard.Affinity))
                        {
                            popTypesCounts[popOnBoard.Affinity] = 0;
                        }

                        popTypesCounts[popOnBoard.Affinity] += popOnBoard.Count;
                    }
                }

                string popString = string.Empty;
                foreach (var popTypesCount in popTypesCounts)
                {
                    if (!string.IsNullOrEmpty(popString))
                    {
                        popString += " ";
                    }

                    popString += string.Format("{0} {1}", popTypesCount.Value, Gui.GetSymbolString(popTypesCount.Key));
                }

                // Inserts " + " only when both parts are present, so a fleet with only growth or
                // only population shows that part alone, and an empty fleet gives an empty string.
                if (!string.IsNullOrEmpty(growthIcon) && !string.IsNullOrEmpty(popString))
                {
                    return growthIcon + " + " + popString;
                }
                else
                {
                    return growthIcon + popString;
                }
            }

            return string.Empty;
        }
    }

    public string Destination
    {
        get
        {
            // Resolves the path's destination to a game node through the positioning service and
            // shows that node's localized name. Otherwise it returns the fixed text
            // "%FleetNoDestinationTitle".
            if (this.Fleet.Path != null && this.Fleet.Path.Destination.IsValid)
            {
                    IPositioningService positioningService = Services.GetService<IPositioningService>();
                    Gui.AssertNotNull(positioningService);
                    GameNode gameNode = positioningService.GetGameNode(this.Fleet.Path.Destination);
                    Gui.AssertNotNull(gameNode);
                    return gameNode.LocalizedName;
            }

            return "%FleetNoDestinationTitle";
        }
    }

    public string FleetStatus
    {
        get
        {
            return string.Empty;
        }
    }

    public bool IsFleet
    {
        get { return this.Fleet != null; }
    }

    public override string Title
    {
        get { return LocalizedName; }
    }

    #endregion

    #region Explicit Interface Methods

    /// <summary>
    /// The result maps each range key to the sum of efficiency × ship offensive power, divided by
    /// the sum of that power. Example: powers 10 and 30 with efficiencies 0.5 and 1.0 give (5 + 30)
    /// / 40 = 0.875. Because the static scratch collections are shared, overlapping calls from
    /// different instances would interfere.
    /// </summary>
    public Dictionary<StaticString, float> GetRangeEfficiencies()
    {
        // First, we remove all existing keys
        GuiGarrison.rangeNames.Clear();
        GuiGarrison.rangeEfficienciesMaxima.Clear();
        Dictionary<StaticString, float> effeciencies = new Dictionary<StaticString, float>();
        int shipCount = 0;

        foreach (Ship ship in Garrison.ShipsIncludingHero)
        {
            // GuiShip.RangeEfficienciesDictionary is a shared static buffer. Clearing it before
            // each ship stops values from the previous ship leaking into this one.
            GuiShip.RangeEfficienciesDictionary.Clear();
            ship.ComputeRangeEfficiencies(GuiShip.RangeEfficienciesDictionary);

            foreach (var kvp in GuiShip.RangeEfficienciesDictionary)
            {
                if (!GuiGarrison.rangeNames.Contains(kvp.Key))
                {
                    GuiGarrison.rangeNames.Add(kvp.Key);
                    // The first time a range key appears, the maximum and the result are both
                    // seeded with 0, so the += lines below always find the key.
                    rangeEfficienciesMaxima.Add(kvp.Key, 0);
                    effeciencies.Add(kvp.Key, 0);
                }

                rangeEfficienciesMaxima[kvp.Key] += ship.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                effeciencies[kvp.Key] += kvp.Value * ship.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
            }

            ++shipCount;
        }

        for (int i = 0; i < GuiGarrison.rangeNames.Count; ++i)
        {
            // Ranges whose total power is 0 are left undivided, which avoids dividing by zero.
            if (GuiGarrison.rangeEfficienciesMaxima[GuiGarrison.rangeNames[i]] > 0)
            {
                effeciencies[GuiGarrison.rangeNames[i]] /= GuiGarrison.rangeEfficienciesMaxima[GuiGarrison.rangeNames[i]];
            }
        }

        return effeciencies;
    }

    #endregion

    /// <summary>
    /// A lazy iterator that creates new GuiShip wrappers on every enumeration. When requested, the
    /// hero ship comes first, unless the garrison is a Hangar or has no hero ship. The regular
    /// ships follow in list order.
    /// </summary>
    public virtual IEnumerable<GuiShip> GetGuiShips(bool includeHero = false)
    {
        if (includeHero && !(this.Garrison is Hangar) && this.Garrison.HeroShip != null)
            yield return new GuiShip(this.Garrison.HeroShip);

        if (this.Garrison.Ships != null)
            for (int i = 0; i < this.Garrison.Ships.Count; i++)
                yield return new GuiShip(this.Garrison.Ships[i]);
    }
}
