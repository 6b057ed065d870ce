/*
 * Service contract for game settings keyed by lobby data names. It maps a name to a
 * GameSettingDefinition and reads a setting's value, visibility and enabled state. It computes
 * items that other settings disable or correct, reads the competitor faction and color for a slot
 * index, and manages unrandomized and cached data.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IGameSettingService : IService
{
    bool IsLobbyDataASetting(StaticString lobbyDataName);

    GameSettingDefinition GetSettingByLobbyDataName(StaticString lobbyDataName);

    /// <summary>
    /// unRandomized defaults to false.
    /// </summary>
    string GetSettingValue(GameSettingDefinition setting, bool unRandomized = false);

    bool IsSettingVisible(GameSettingDefinition setting);

    bool IsSettingEnabled(GameSettingDefinition setting);

    /// <summary>
    /// The aggregate list is passed by ref, so the callee may also replace the list object that the
    /// caller holds.
    /// </summary>
    void GetDisabledSettingItemsForSetting(GameSettingDefinition settingToCheck, ref List<GameSettingDefinition.ItemDefinition> aggregatedDisabledSettingItems);

    GameSettingDefinition.ItemDefinition GetCorrectedSettingItemIfConstrainedByOthers(GameSettingDefinition settingToCheck, GameSettingDefinition.ItemDefinition settingItemToCheck);

    /// <summary>
    /// Returns setting and item pairs as KeyValuePair entries, keyed by GameSettingDefinition.
    /// </summary>
    IEnumerable<KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>> GetCorrectedSettingsItemsIfConstrainedBySetting(GameSettingDefinition modifiedSetting);

    StaticString GetCompetitorFactionName(int slotIndex);

    int GetCompetitorColorIndex(int slotIndex);

    void UnrandomizedSettings();

    void ClearUnrandomizedSettings();

    void ClearCachedData();
}
