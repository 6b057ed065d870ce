/*
 * Wraps a ship design, and optionally a live ship built from it, for the GUI. Each interface
 * member reads a simulation property, a descriptor or a cost from one of them and returns a number
 * or display text. Members that prefer live values check Ship first and fall back to
 * ShipDesign.Ship, the design's template ship; the other stat members read the template directly.
 * Slot wrappers are built lazily from the design layout and cached until SetGuiHull or
 * ResetShipDesign drops them, so the next read rebuilds them. GetStatValue reaches the ShipStat
 * string properties by reflection, and ReleaseShipDesign disposes the design, after which members
 * that read ShipDesign cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiShipDesign : GuiWrapper, IGuiConstructible, IShipInfoProvider, IShipResourceTransferInfoProvider,
    IPropertiesProvider, IComparable, IComparable<GuiShipDesign>, IPoliticalImpactProvider,
    IEmpirePointGainProvider, IRangeEfficiencyProvider, IGuiCategoryProvider,
    IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider,
    IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// Stat keys for GetStatValue, which appends "Property" to the key. For example, ShipStatHealth
    /// resolves to ShipStatHealthProperty. Each key in this group has a matching ...Property member
    /// below.
    /// </summary>
    public static readonly StaticString ShipStatName = "ShipStatName";

    public static readonly StaticString ShipStatHull = "ShipStatHull";

    public static readonly StaticString ShipStatSize = "ShipStatSize";

    public static readonly StaticString ShipStatRole = "ShipStatRole";

    public static readonly StaticString ShipStatBonus1 = "ShipStatBonus1";

    public static readonly StaticString ShipStatBonus2 = "ShipStatBonus2";

    public static readonly StaticString ShipStatHealth = "ShipStatHealth";

    public static readonly StaticString ShipStatOffensiveMilitaryPower = "ShipStatOffensiveMilitaryPower";

    public static readonly StaticString ShipStatDefensiveMilitaryPower = "ShipStatDefensiveMilitaryPower";

    public static readonly StaticString ShipStatMovement = "ShipStatMovement";

    public static readonly StaticString ShipStatMaximumMovement = "ShipStatMaximumMovement";

    public static readonly StaticString ShipStatManpower = "ShipStatManpower";

    public static readonly StaticString ShipStatMaximumManpower = "ShipStatMaximumManpower";

    public static readonly StaticString ShipStatCommandPoints = "ShipStatCommandPoints";

    /// <summary>
    /// Descriptor type names passed to GetDescriptorFromType and GetDescriptorNameFromType on the
    /// template ship. The two bonus types use the same text as the bonus stat keys above.
    /// </summary>
    public static readonly StaticString ReadOnlyShipRoleDescriptorType = "ShipRole";

    public static readonly StaticString ReadOnlyShipSizeDescriptorType = "ShipSize";

    public static readonly StaticString ReadOnlyShipStatBonus1DescriptorType = "ShipStatBonus1";

    public static readonly StaticString ReadOnlyShipStatBonus2DescriptorType = "ShipStatBonus2";

    public static readonly StaticString ShipSizeSmall = "ShipSizeSmall";

    public static readonly StaticString ShipSizeMedium = "ShipSizeMedium";

    public static readonly StaticString ShipSizeLarge = "ShipSizeLarge";

    public static readonly StaticString ShipSizeMothership = "ShipSizeMothership";

    /// <summary>
    /// Backing cache for GuiSlots. Null means the slots have not been built yet, or were dropped by
    /// a hull or design reset.
    /// </summary>
    private List<GuiSlot> privateGuiSlots;

    /// <summary>
    /// Design-only wrapper. Ship starts as the design's own template ship, so the live-value
    /// branches below read the template until Ship is reassigned.
    /// </summary>
    public GuiShipDesign(ShipDesign shipDesign) : base(shipDesign.Name)
    {
        this.ShipDesign = shipDesign;
        this.Ship = this.ShipDesign.Ship;
    }

    /// <summary>
    /// Wrapper for an existing ship. The wrapper name comes from the ship's design, and live-value
    /// members read this ship.
    /// </summary>
    public GuiShipDesign(Ship ship) : base(ship.ShipDesign.Name)
    {
        this.ShipDesign = ship.ShipDesign;
        this.Ship = ship;
    }

    public ShipDesign ShipDesign { get; private set; }

    /// <summary>
    /// Has a public setter. Setting it to null makes live-value members fall back to
    /// ShipDesign.Ship.
    /// </summary>
    public Ship Ship { get; set; }

    /// <summary>
    /// Looks the wrapper up through the GUI provider service on every read. Returns null while the
    /// design has no hull.
    /// </summary>
    public GuiHull GuiHull
    {
        get
        {
            if (this.ShipDesign.Hull != null)
            {
                return Gui.GuiWrapperProviderService.GetGuiHull(this.ShipDesign.Hull);
            }
            return null;
        }
    }

    public List<GuiSlot> GuiSlots
    {
        get
        {
            // Built only on the first read once a layout with slots exists: one GuiSlot per layout
            // slot, in layout order, each bound to the design's template ship rather than to Ship.
            // Later reads return the same list until it is nulled. Returns null while the design
            // has no layout or slots.
            if (this.privateGuiSlots == null && this.ShipDesign.Layout != null && this.ShipDesign.Layout.Slots != null)
            {
                this.privateGuiSlots = new List<GuiSlot>();
                for (int i = 0; i < this.ShipDesign.Layout.Slots.Count; i++)
                {
                    this.privateGuiSlots.Add(new GuiSlot(this.ShipDesign.Ship, this.ShipDesign.Layout.Slots[i]));
                }
            }
            return this.privateGuiSlots;
        }

        // Private, so only the reset methods below clear the cache through it.
        private set
        {
            this.privateGuiSlots = value;
        }
    }
    /// <summary>
    /// The same number orders wrappers in CompareTo.
    /// </summary>
    public uint Model
    {
        get { return this.ShipDesign.Model; }
    }

    /// <summary>
    /// The design's localized name. GetFullTitle adds the revision suffix on top of it.
    /// </summary>
    public override string Title
    {
        get
        {
            return this.ShipDesign.LocalizedName;
        }
    }

    /// <summary>
    /// Fixed category and tooltip class strings for every ship design wrapper. The sub-category is
    /// always empty.
    /// </summary>
    public override string Category
    {
        get
        {
            return "CategoryShipDesign";
        }
    }

    public override string SubCategory
    {
        get
        {
            return string.Empty;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "ShipDesign";
        }
    }
    #region IGuiCategoryProvider
    public virtual StaticString DefaultClass
    {
        get;
        protected set;
    }
    #endregion
    #region IGuiConstructible
    /// <summary>
    /// The design itself serves as the constructible. The cost and political-impact members below
    /// read through it.
    /// </summary>
    public IConstructible Constructible
    {
        get { return this.ShipDesign; }
    }

    public Construction Construction { get; set; }
    #endregion

    #region IContextualDescriptorProvider

    /// <summary>
    /// Context tags, prerequisites and queue class pass straight through to the design.
    /// </summary>
    public Tags IgnoreContextTags
    {
        get { return this.ShipDesign.IgnoreContextTags; }
    }

    #endregion
    #region ICostProvider
    /// <summary>
    /// Costs, current stocks, cost reductions and the buyout modifier are all read straight from
    /// the design.
    /// </summary>
    public ICost[] Costs
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.Costs;
            }
            return this.ShipDesign.Costs;
        }
    }

    public IStock[] CurrentStocks
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.CurrentStocks;
            }
            return this.ShipDesign.CurrentStocks;
        }
    }

    public CostReduction[] CostReductions
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.CostReductions;
            }
            return this.ShipDesign.CostReductions;
        }
    }

    public float BuyoutCostModifier
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.BuyoutCostModifier;
            }
            return this.ShipDesign.BuyoutCostModifier;
        }
    }
    #endregion

    public Prerequisite[] Prerequisites
    {
        get
        {
            return this.ShipDesign.Prerequisites;
        }
    }

    public MetaPrerequisite[] MetaPrerequisites
    {
        get
        {
            return this.ShipDesign.MetaPrerequisites;
        }
    }

    public StaticString DefaultClassInQueue
    {
        get
        {
            return this.ShipDesign.DefaultClassInQueue;
        }
    }

    #region IShipUpkeepProvider

    /// <summary>
    /// Returns "-" when UpkeepValues is null or empty. Otherwise only the money entry is shown:
    /// TryGetValue leaves 0 if that key is missing, and the formatted number is followed by the "
    /// [upkeepColored]" markup token.
    /// </summary>
    public string Upkeep
    {
        get
        {
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            if (upkeepValues == null || upkeepValues.Count == 0)
            {
                return "-";
            }
            float moneyUpkeep = 0f;
            upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out moneyUpkeep);
            return moneyUpkeep.ToString(0, false, false) + " [upkeepColored]";
        }
    }

    /// <summary>
    /// Sums every entry. With the single entry UpkeepValues builds, this equals the garrison money
    /// upkeep.
    /// </summary>
    public float UpkeepTotalValue
    {
        get
        {
            float total = 0f;
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            foreach (KeyValuePair<StaticString, float> upkeepEntry in upkeepValues)
            {
                total += upkeepEntry.Value;
            }
            return total;
        }
    }

    /// <summary>
    /// Built fresh on each read. It holds one entry, keyed by the star-system money upkeep name,
    /// whose value is the garrison money upkeep property of Ship, not of the template.
    /// </summary>
    public Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            Dictionary<StaticString, float> planetUpkeeps = new Dictionary<StaticString, float>(1);
            StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
            planetUpkeeps.Add(systemMoneyUpkeep, this.Ship.GetPropertyValue(SimulationProperties.Ship.GarrisonMoneyUpkeep));
            return planetUpkeeps;
        }
    }

    #endregion
    
    #region IDescriptorEffectProvider
    /// <summary>
    /// Role comes from the design's role object. Size is the name of the ShipSize-type descriptor
    /// on the template ship.
    /// </summary>
    public StaticString Role
    {
        get
        {
            return this.ShipDesign.Role.Name;
        }
    }

    public StaticString Size
    {
        get
        {
            return this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType);
        }
    }

    /// <summary>
    /// Designs carry no level or experience, so these are fixed values. NextLevelExperience is 1,
    /// so a progress ratio comes out as 0 / 1 = 0.
    /// </summary>
    public StaticString Level
    {
        get
        {
            return StaticString.Empty;
        }
    }

    public float CurrentExperience
    {
        get
        {
            return 0f;
        }
    }

    public float NextLevelExperience
    {
        get
        {
            return 1f;
        }
    }

    public float ExperiencePerTurn
    {
        get
        {
            return 0f;
        }
    }
    #endregion
    #region IRoleProvider
    /// <summary>
    /// Returns -1 when the design's role is not exploration. Otherwise it returns the probe stock
    /// of Ship, or of the template when Ship is null.
    /// </summary>
    public float CurrentProbeStock
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    float shipProbeStock = this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
                    return shipProbeStock;
                }
                else
                {
                    float shipProbeStock = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
                    return shipProbeStock;
                }
            }
            return -1f;
        }
    }

    /// <summary>
    /// Uses the same exploration check, but also returns -1 when the maximum is 0 or less. Callers
    /// therefore see -1 rather than a zero maximum.
    /// </summary>
    public float MaximumProbeStock
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    float maximumShipProbeStock = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (maximumShipProbeStock > 0f)
                    {
                        return maximumShipProbeStock;
                    }
                }
                else
                {
                    float maximumShipProbeStock = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (maximumShipProbeStock > 0f)
                    {
                        return maximumShipProbeStock;
                    }
                }
            }
            return -1f;
        }
    }

    /// <summary>
    /// Text form of the maximum probe stock under the same conditions. It is an empty string
    /// wherever MaximumProbeStock would give -1.
    /// </summary>
    public string ExpeditionPower
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    float maximumShipProbeStock = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (maximumShipProbeStock > 0f)
                    {
                        return maximumShipProbeStock.ToString(0, false, false);
                    }
                }
                else
                {
                    float maximumShipProbeStock = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (maximumShipProbeStock > 0f)
                    {
                        return maximumShipProbeStock.ToString(0, false, false);
                    }
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Designs report no cargo text and are never mercenary.
    /// </summary>
    public string AutomatedShipCargo
    {
        get
        {
            return string.Empty;
        }
    }

    public bool IsMercenary
    {
        get
        {
            return false;
        }
    }

    #endregion

    #region IShipInfoProvider
    /// <summary>
    /// Full title with no label, so the revision number is appended without truncation (see
    /// GetFullTitle).
    /// </summary>
    public string ShipStatNameProperty
    {
        get
        {
            return this.GetFullTitle(null, false);
        }
    }

    /// <summary>
    /// Shows the text "&lt;null&gt;" when the design has no hull.
    /// </summary>
    public string ShipStatHullProperty
    {
        get
        {
            if (this.ShipDesign.Hull != null)
            {
                return Gui.GetTitle(this.ShipDesign.Hull.Name);
            }
            return "<null>";
        }
    }

    /// <summary>
    /// Role and size text come from the descriptor of that type on the template ship: its title for
    /// the label and its description for the tooltip.
    /// </summary>
    public string ShipStatRoleProperty
    {
        get
        {
            return Gui.GetTitle(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType));
        }
    }

    public bool HasShipStatRole
    {
        get
        {
            return null != this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType);
        }
    }

    public string ShipStatRoleTooltip
    {
        get
        {
            return Gui.GetDescription(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType));
        }
    }

    public string ShipStatSizeProperty
    {
        get
        {
            return Gui.GetTitle(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType));
        }
    }

    public string ShipStatSizeTooltip
    {
        get
        {
            return Gui.GetDescription(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType));
        }
    }

    /// <summary>
    /// The first bonus counts as present when a descriptor of its type exists on the template ship.
    /// Its label is empty when none exists, and its tooltip then falls back to the description of
    /// the type name itself.
    /// </summary>
    public bool HasShipStatBonus1
    {
        get
        {
            return this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType) != null;
        }
    }

    public string ShipStatBonus1Property
    {
        get
        {
            SimulationDescriptor descriptorFromType = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
            if (descriptorFromType != null)
            {
                return Gui.GetTitle(descriptorFromType.Name);
            }
            return string.Empty;
        }
    }

    public string ShipStatBonus1Tooltip
    {
        get
        {
            SimulationDescriptor descriptorFromType = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
            if (descriptorFromType != null)
            {
                return Gui.GetDescription(descriptorFromType.Name);
            }
            return Gui.GetDescription(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
        }
    }

    /// <summary>
    /// Presence and label for the second bonus type follow the same pattern as the first.
    /// </summary>
    public bool HasShipStatBonus2
    {
        get
        {
            return this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType) != null;
        }
    }

    public string ShipStatBonus2Property
    {
        get
        {
            SimulationDescriptor descriptorFromType = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType);
            if (descriptorFromType != null)
            {
                return Gui.GetTitle(descriptorFromType.Name);
            }
            return string.Empty;
        }
    }

    public string ShipStatBonus2Tooltip
    {
        get
        {
            SimulationDescriptor descriptorFromType = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType);
            if (descriptorFromType != null)
            {
                return Gui.GetDescription(descriptorFromType.Name);
            }
            return Gui.GetDescription(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
        }
    }

    /// <summary>
    /// With a live ship, shows current and maximum health as "current/maximum". Design-only
    /// wrappers show the template's maximum alone.
    /// </summary>
    public string ShipStatHealthProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format("{0}/{1}", this.Ship.GetPropertyValue(SimulationProperties.Ship.Health).ToString(0, false, false), this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0, false, false));
            }
            return string.Format(this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0, false, false), new object[0]);
        }
    }

    /// <summary>
    /// Always the template's maximum, whatever Ship holds.
    /// </summary>
    public string ShipStatMaximumHealthProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0, false, false);
        }
    }

    /// <summary>
    /// Offensive and defensive power, movement, manpower and command points prefer Ship and fall
    /// back to the template.
    /// </summary>
    public string ShipStatOffensiveMilitaryPowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0, false, false);
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0, false, false);
        }
    }

    public string ShipStatDefensiveMilitaryPowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0, false, false);
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0, false, false);
        }
    }

    public string ShipStatVisionRangeProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.VisionRange).ToString(0, false, false);
        }
    }

    /// <summary>
    /// With Ship set, shows current and maximum movement as "current/maximum". Otherwise it shows
    /// only the template's Movement value.
    /// </summary>
    public string ShipStatMovementProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format("{0}/{1}", this.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0, false, false), this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement).ToString(0, false, false));
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0, false, false);
        }
    }

    public string ShipStatMaximumMovementProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0, false, false);
        }
    }

    /// <summary>
    /// With Ship set, shows stock, maximum and refill rate as "stock/maximum (rate)"; the rate is
    /// formatted with a different last flag. Otherwise it shows the template's maximum alone.
    /// </summary>
    public string ShipStatManpowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format("{0}/{1} ({2})", this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock).ToString(0, false, false), this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false), this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerRefillRate).ToString(0, false, true));
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false);
        }
    }

    public string ShipStatMaximumManpowerProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false);
        }
    }

    /// <summary>
    /// Range text "0 - maximum", using Ship's maximum manpower or the template's.
    /// </summary>
    public string ShipStatManpowerOptionalCostProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format("0 - {0}", this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false));
            }
            return string.Format("0 - {0}", this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0, false, false));
        }
    }

    public string ShipStatCommandPointsProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.CommandPoints).ToString(0, false, false);
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.CommandPoints).ToString(0, false, false);
        }
    }

    /// <summary>
    /// Raw float reads from the template ship only, ignoring Ship even when one is set.
    /// </summary>
    public float KineticPower
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);
        }
    }

    public float MissilePower
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);
        }
    }

    public float LaserPower
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);
        }
    }

    public float BeamPower
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);
        }
    }

    public float FighterUnitsCount
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
        }
    }

    public float BomberUnitsCount
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
        }
    }

    public float HealthBonus
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShipHealth);
        }
    }

    /// <summary>
    /// The share of absorption in absorption plus hull weakness. For example, absorption 30 and
    /// weakness 70 give 30 / 100 = 0.3; both zero gives NaN under float division.
    /// </summary>
    public float PlatingAbsorption
    {
        get
        {
            float absorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
            float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
            return absorption / (absorption + hullWeakness);
        }
    }

    public float ShieldCapacity
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Shield);
        }
    }

    /// <summary>
    /// The same ratio for shields: ShieldAbsorption against the same HullWeakness.
    /// </summary>
    public float ShieldAbsorption
    {
        get
        {
            float absorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
            float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
            return absorption / (absorption + hullWeakness);
        }
    }

    /// <summary>
    /// Damage per second for the long, medium and short range bands, read from the template ship.
    /// </summary>
    public float DPSAtLongRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLong);
        }
    }

    public float DPSAtMediumRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMedium);
        }
    }

    public float DPSAtShortRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondShort);
        }
    }
    #endregion
    #region IShipResourceTransferInfoProvider
    /// <summary>
    /// Three-step fallback for the empire. If Ship has an empire, that ship and empire are used.
    /// Otherwise the design's empire is used with the template. Otherwise the GUI's player empire
    /// is used with the template.
    /// </summary>
    public float MaximumLifeforceTransferPerTurn
    {
        get
        {
            if (this.Ship != null && this.Ship.Empire != null)
            {
                return this.Ship.GetMaximumLifeforcePerTurn(this.Ship.Empire);
            }
            if (this.ShipDesign.Empire != null)
            {
                return this.ShipDesign.Ship.GetMaximumLifeforcePerTurn(this.ShipDesign.Empire);
            }
            return this.ShipDesign.Ship.GetMaximumLifeforcePerTurn(Gui.PlayerEmpire);
        }
    }

    /// <summary>
    /// Fixed at 0 for designs.
    /// </summary>
    public float LifeforceTransferPerTurn
    {
        get
        {
            return 0f;
        }
    }

    #endregion
    #region IPoliticalImpactProvider
    /// <summary>
    /// Picks the politics of the political event with the highest Power among the constructible's
    /// population events, skipping non-political events. The comparison is strict and starts at 0,
    /// so ties keep the first match and powers of 0 or less never win. For example, powers 2, 5, 5
    /// pick the first 5. Returns StaticString.Empty when nothing qualifies.
    /// </summary>
    public StaticString ImpactedPoliticsName
    {
        get
        {
            StaticString result = StaticString.Empty;
            IEnumerable<PopulationEventDefinition> populationEventDefinitions = this.Constructible.PopulationEventDefinitions;
            if (populationEventDefinitions != null)
            {
                float highestPower = 0f;
                foreach (PopulationEventDefinition item in populationEventDefinitions)
                {
                    PopulationPoliticalEventDefinition populationPoliticalEventDefinition = item as PopulationPoliticalEventDefinition;
                    if (populationPoliticalEventDefinition == null)
                    {
                        continue;
                    }
                    if (populationPoliticalEventDefinition.Power > highestPower)
                    {
                        highestPower = populationPoliticalEventDefinition.Power;
                        result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
                    }
                }
            }
            return result;
        }
    }

    #endregion
    #region IDescritorOwner implementation
    /// <summary>
    /// Descriptor queries pass straight through to the design.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.ShipDesign.GetDescriptors();
    }

    /// <summary>
    ///   Retrieves the sequence of descriptors that are currently in queued state.
    /// </summary>
    /// <returns>The sequence of descriptors.</returns>
    public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
    {
        return this.ShipDesign.GetDescriptorsInQueue();
    }

    #endregion

    #region IPropertiesProvider
    /// <summary>
    /// Looks up a public property named statName plus "Property" on the runtime type, so subclass
    /// properties are found too; for example, ShipStatHealth reads ShipStatHealthProperty.
    /// GetProperty returns null for a name with no such property. A float goes to Gui.FormatAmount
    /// only when formatHighAmount is set; any other value is cast to string.
    /// </summary>
    public string GetStatValue(StaticString statName, bool formatHighAmount = false)
    {
        PropertyInfo property = base.GetType().GetProperty(statName + "Property");
        object value = property.GetValue(this, null);
        if (value is float && formatHighAmount)
        {
            return Gui.FormatAmount((float)value, true, false, false);
        }
        return (string)value;
    }

    #endregion
    #region GuiWrapper implementation
    /// <summary>
    ///   Retrieve an image for this element.
    /// </summary>
    /// <param name="size">The target size of the image</param>
    /// <returns>The image.</returns>
    public override UnityEngine.Texture2D GetImage(StaticString size)
    {
        // The image is keyed by the design's hull GUI element name at the requested size.
        return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size);
    }

    #endregion

    /// <summary>
    /// Slot wrappers are reset and dropped before the hull changes, so the next GuiSlots read
    /// rebuilds them from the design's layout after the change. The null check goes through the
    /// lazy getter, so uncached slots for the current layout are created here and reset at once. A
    /// null guiHull clears the design's hull.
    /// </summary>
    public void SetGuiHull(GuiHull guiHull)
    {
        if (this.GuiSlots != null)
        {
            this.GuiSlots.ForEach(delegate (GuiSlot obj)
            {
                obj.Reset();
            });
            this.GuiSlots.Clear();
            this.GuiSlots = null;
        }
        if (guiHull != null)
        {
            this.ShipDesign.SetHull(guiHull.HullDefinition);
            return;
        }
        this.ShipDesign.SetHull(null);
    }

    /// <summary>
    /// Tears down the slots the same way as SetGuiHull, then has the design reset itself from
    /// baseShipDesign.
    /// </summary>
    public void ResetShipDesign(ShipDesign baseShipDesign)
    {
        if (this.GuiSlots != null)
        {
            this.GuiSlots.ForEach(delegate (GuiSlot obj)
            {
                obj.Reset();
            });
            this.GuiSlots.Clear();
            this.GuiSlots = null;
        }
        this.ShipDesign.ResetShipDesign(baseShipDesign);
    }

    /// <summary>
    /// Disposes and nulls the design, and a second call does nothing. After it, members that read
    /// ShipDesign throw NullReferenceException.
    /// </summary>
    public void ReleaseShipDesign()
    {
        if (this.ShipDesign != null)
        {
            this.ShipDesign.Dispose();
            this.ShipDesign = null;
        }
    }

    /// <summary>
    /// The non-generic overload casts its argument, so an argument of another type throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
        return this.CompareTo((GuiShipDesign)obj);
    }

    /// <summary>
    /// Orders wrappers by the design's Model number, not by name.
    /// </summary>
    public int CompareTo(GuiShipDesign other)
    {
        return this.ShipDesign.Model.CompareTo(other.ShipDesign.Model);
    }

    /// <summary>
    /// Reads the live ship first, then the template, and returns 0 when neither is available.
    /// </summary>
    public float GetPropertyValue(StaticString propertyName)
    {
        if (this.Ship != null)
        {
            return this.Ship.GetPropertyValue(propertyName);
        }
        if (this.ShipDesign != null && this.ShipDesign.Ship != null)
        {
            return this.ShipDesign.Ship.GetPropertyValue(propertyName);
        }
        return 0f;
    }

    #region IGuiLabelProvider
    /// <summary>
    /// A revision suffix is added only when DisplayedRevision is above 1. For example, title
    /// "Scout" with revision 3 becomes "Scout 3" when wordWrap is set or no label is given. With a
    /// label and no wrap, the title and label go to the AgeUtils truncation helpers, with the
    /// revision passed as a separate suffix. Revision 0 or 1 shows the title alone.
    /// </summary>
    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        string title = this.Title;
        string result = title;
        if (wordWrap || label == null)
        {
            if (this.ShipDesign.DisplayedRevision > 1u)
            {
                result = title + " " + this.ShipDesign.DisplayedRevision.ToString();
            }
        }
        else if (this.ShipDesign.DisplayedRevision > 1u)
        {
            string suffix = this.ShipDesign.DisplayedRevision.ToString();
            AgeUtils.TruncateStringWithSuffix(title, suffix, label, out result);
        }
        else
        {
            AgeUtils.TruncateString(title, label, out result);
        }
        return result;
    }

    #endregion
    #region IFinalCostsProvider
    /// <summary>
    /// Gui.MergeAndFormatCosts does the formatting over the design's costs.
    /// </summary>
    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return Gui.MergeAndFormatCosts(this.ShipDesign, costResolutionContext);
    }

    /// <summary>
    /// Sums production cost only over entries whose resource is SystemProduction. Other resources
    /// add nothing, and null Costs gives 0.
    /// </summary>
    public float GetIndustryCost(ICostResolutionContext context)
    {
        float industryCost = 0f;
        if (this.Constructible.Costs != null)
        {
            for (int i = 0; i < this.Constructible.Costs.Length; i++)
            {
                if (this.Constructible.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                {
                    industryCost += DepartmentOfTheTreasury.GetProductionCost(context, this.Constructible.Costs[i]);
                }
            }
        }
        return industryCost;
    }

    /// <summary>
    /// Each cost entry, with bonuses applied, is converted through the empire-point converter.
    /// Entries for which TryConvertCostTo fails add nothing, and null Costs gives 0.
    /// </summary>
    public float GetEmpirePointGain(ICostResolutionContext costResolutionContext)
    {
        float empirePointGain = 0f;
        if (this.Constructible.Costs != null)
        {
            for (int i = 0; i < this.Constructible.Costs.Length; i++)
            {
                float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Constructible, this.Constructible.Costs[i], null);
                float convertedCost;
                if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.EmpirePointGainOnConstructionConverterName, this.Constructible.Costs[i].ResourceName, productionCostWithBonus, costResolutionContext, out convertedCost))
                {
                    empirePointGain += convertedCost;
                }
            }
        }
        return empirePointGain;
    }

    /// <summary>
    /// Rounded to the nearest integer, so a gain of 12.6 shows as "+13 [prestigeColored]".
    /// </summary>
    public string GetEmpirePointGainString(ICostResolutionContext costResolutionContext)
    {
        float empirePointGain = this.GetEmpirePointGain(costResolutionContext);
        return "+" + Mathf.RoundToInt(empirePointGain) + " [prestigeColored]";
    }
    #endregion
    #region IRangeEfficiencyProvider
    /// <summary>
    /// GuiShip computes the range efficiencies from the template ship, not from Ship.
    /// </summary>
    public Dictionary<StaticString, float> GetRangeEfficiencies()
    {
        return GuiShip.ComputeRangeEfficiencies(this.ShipDesign.Ship);
    }
    #endregion
}
