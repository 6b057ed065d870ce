/*
 * Static helpers for battle screens. They sum the military power of an encounter group's leading
 * empire and average the ships' efficiency at one range. They also fill the location and arena
 * labels and tooltips, compare two flotilla ranges, and check whether an empire takes part in an
 * active encounter. Each method stands alone and keeps no state. RefreshLocationAndArena and
 * IsEmpireInBattle read shared data through Services lookups of the colonized star system and
 * encounter repositories.
 */
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public static class GuiBattleHelpers
{
    #region military power

    /// <summary>
    /// Only garrisons whose contender belongs to the group leader's empire are counted. With
    /// isSetup they come from the group's Setup contender setups, otherwise from the live
    /// contenders. Reinforcement garrisons are skipped, and relativeMilitaryPower picks
    /// RelativeMilitaryPower over MilitaryPower. When nothing matches, the result stays 0.
    /// </summary>
    public static float GetMilitaryPower(EncounterGroup encounterGroup, bool isSetup, bool relativeMilitaryPower)
    {
        float encounterPower = 0;

        var garrisons = new System.Collections.Generic.List<GuiBattleGarrison>();
        if (isSetup)
        {
            foreach (var contenderSetup in encounterGroup.Setup.ContenderSetups)
            {
                if (contenderSetup.ContenderIndex == encounterGroup.Leader.Empire.Index)
                {
                    foreach (var garrisonSetup in contenderSetup.GarrisonSetups)
                    {
                        // In setup mode the destroyed flag comes from the whole group's status,
                        // while the live branch below uses each contender's own group status.
                        garrisons.Add(new GuiBattleGarrison(garrisonSetup, encounterGroup.Status == EncounterEntityStatus.Destroyed, true));
                    }
                }
            }
        }
        else
        {
            foreach (var contender in encounterGroup.Contenders)
            {
                if (contender.Empire.Index == encounterGroup.Leader.Empire.Index)
                {
                    foreach (var garrison in contender.Garrisons)
                    {
                        garrisons.Add(new GuiBattleGarrison(garrison, contender.Group.Status == EncounterEntityStatus.Destroyed, true));
                    }
                }
            }
        }

        foreach (var guiBattleGarrison in garrisons)
        {
            if (!guiBattleGarrison.IsReinforcement)
            {
                if (relativeMilitaryPower)
                {
                    encounterPower += guiBattleGarrison.RelativeMilitaryPower;
                }
                else
                {
                    encounterPower += guiBattleGarrison.MilitaryPower;
                }
            }
        }

        return encounterPower;
    }


    #endregion

    #region ranges

    /// <summary>
    /// Each ship adds the efficiency stored under rangeName. A missing name makes FirstOrDefault
    /// return a default pair whose Value is 0, and that 0 still counts toward the average. For
    /// example, 0.8, 0.6 and a missing range average to (0.8 + 0.6 + 0) / 3 ≈ 0.47.
    /// </summary>
    public static float GetAverageRangeEfficiency(System.Collections.Generic.IEnumerable<IEncounterShipRequestedData> shipDatas, string rangeName)
    {
        var allRangeEffectiveness = new System.Collections.Generic.List<float>();
        foreach (var shipData in shipDatas)
        {
            var ship = new GuiShip(shipData.Ship);
            allRangeEffectiveness.Add(ship.GetRangeEfficiencies().FirstOrDefault(kvp => kvp.Key == rangeName).Value);
        }
        float averageRangeEffectiveness = 0;
        // Average throws on an empty sequence, so no ships gives 0 here instead.
        if (allRangeEffectiveness.Count > 0)
        {
            averageRangeEffectiveness = allRangeEffectiveness.Average();
        }
        return averageRangeEffectiveness;
    }


    #endregion

    /// <summary>
    /// Works from the encounter's arena orbit node. If that node is null, no label or tooltip is
    /// touched. Each label and tooltip argument may be null and is then skipped on its own.
    /// </summary>
    public static void RefreshLocationAndArena(Encounter encounter, AgePrimitiveLabel locationLabel, AgeTooltip locationTooltip, AgePrimitiveLabel arenaNameLabel, AgeTooltip arenaTooltip)
    {
        Gui.AssertNotNull(encounter);

        // Location
        var node = encounter.Arena.Orbit;
        if (node != null && locationLabel != null)
        {
            locationLabel.Text = node.LocalizedName;
            // The tint starts white and is replaced by the owning empire's color only when a
            // colony is found at the node.
            locationLabel.TintColor = UnityEngine.Color.white;

            var colonizedStarSystems = new System.Collections.Generic.List<ColonizedStarSystem>();
            var repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            var starSystems = repositoryService.GetValues(node.NodePosition);
            if (starSystems != null)
            {
                colonizedStarSystems.AddRange(starSystems);
            }
            ColonizedStarSystem colonizedStarSystem = null;

            // The loop does not break, so when several systems at the position are colonies, the
            // last one in the list wins.
            for (int i = 0; i < colonizedStarSystems.Count; i++)
            {
                if (colonizedStarSystems[i].State == StarSystemState.Colony)
                {
                    colonizedStarSystem = colonizedStarSystems[i];
                }
            }

            if (colonizedStarSystem != null)
            {
                locationLabel.TintColor = colonizedStarSystem.Empire.Color;
            }

            if (locationTooltip != null)
            {
                // Only star system nodes get a star system tooltip; any other node has its tooltip
                // cleared.
                if (node is StarSystemNode)
                {
                    var guiStarSystem = new GuiStarSystem(node as StarSystemNode, colonizedStarSystem);
                    locationTooltip.Class = guiStarSystem.TooltipClass;
                    locationTooltip.Content = guiStarSystem.Name;
                    locationTooltip.Target = guiStarSystem;
                    locationTooltip.Context = guiStarSystem;
                    locationTooltip.Anchor = null;
                    locationTooltip.AnchorMode = AgeTooltipAnchorMode.HorizontalCenter;
                }
                else
                {
                    locationTooltip.Class = string.Empty;
                    locationTooltip.Content = string.Empty;
                    locationTooltip.Target = null;
                    locationTooltip.Context = null;
                }
            }
        }

        // Ground Element Name
        if (node != null && arenaNameLabel != null)
        {
            // Effect titles are joined with ", ", so two descriptors give "TitleA, TitleB". With
            // none, the label falls back to the localized no-effects title.
            var globalEffectsDescriptors = encounter.Arena.Orbit.GetEncounterGlobalEffectDescriptors();
            string groundEffectsTitleText = string.Empty;
            foreach (var descriptor in globalEffectsDescriptors)
            {
                if (!string.IsNullOrEmpty(groundEffectsTitleText))
                {
                    groundEffectsTitleText += ", ";
                }
                groundEffectsTitleText += Gui.GetLocalizedTitle(descriptor.Name);
            }

            arenaNameLabel.Text = string.IsNullOrEmpty(groundEffectsTitleText) ? Gui.Localize("%PanelFeatureNoEffectsTitle") : groundEffectsTitleText;

            if (arenaTooltip != null)
            {
                // The descriptors are enumerated a second time here to choose between the
                // "Effects" tooltip and a released "Simple" one.
                if (globalEffectsDescriptors.Count() > 0)
                {
                    arenaTooltip.Class = "Effects";
                    arenaTooltip.Content = encounter.Arena.Name;
                    arenaTooltip.Target = encounter.Arena.Orbit;
                }
                else
                {
                    arenaTooltip.Class = "Simple";
                    arenaTooltip.ReleaseData();
                }
            }
        }
    }

    /// <summary>
    /// Cyclic comparison: Short beats Medium, Medium beats Long, Long beats Short. Both arguments
    /// are compared as enum names, so they must equal the ToString output exactly. Equal ranges or
    /// any other string give false, and false for one side does not mean true for the other.
    /// </summary>
    public static bool GetFlotillaDominance(string myFLotillaRange, string hisFlotillaRange)
    {
        bool myFLotillaDominance = ((myFLotillaRange == GuiShip.ShipEfficiencyRange.Short.ToString() && hisFlotillaRange == GuiShip.ShipEfficiencyRange.Medium.ToString())
                            || (myFLotillaRange == GuiShip.ShipEfficiencyRange.Medium.ToString() && hisFlotillaRange == GuiShip.ShipEfficiencyRange.Long.ToString())
                            || (myFLotillaRange == GuiShip.ShipEfficiencyRange.Long.ToString() && hisFlotillaRange == GuiShip.ShipEfficiencyRange.Short.ToString()));
        return myFLotillaDominance;
    }

    /// <summary>
    /// Returns true when the given empire is a contender in any encounter that is current, in
    /// progress or loading. If the repository service is missing, it returns false.
    /// </summary>
    public static bool IsEmpireInBattle(Empire empire)
    {
        var encounterRepository = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepository != null)
        {
            foreach (var encounter in encounterRepository.Encounters)
            {
                if (encounter.State == EncounterState.Setup
                    || encounter.State == EncounterState.InProgress
                    || encounter.State == EncounterState.Loading)
                {
                    // Returns at the first matching contender, so later groups and encounters are
                    // not scanned.
                    for (int i = 0; i < encounter.Groups.Length; i++)
                    {
                        for (int j = 0; j < encounter.Groups[i].Contenders.Count; j++)
                        {
                            // The comparison is made against the given empire's index.
                            if (encounter.Groups[i].Contenders[j].Empire.Index == empire.Index)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }
}
