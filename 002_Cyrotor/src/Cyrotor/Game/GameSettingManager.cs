/*
 * Answers queries about game settings and how they affect one another. It resolves each setting's
 * current value from the session lobby, then the application registry, then the definition's
 * editable or default value. It decides whether a setting is visible or enabled from conditions on
 * other settings' values and on counters. Load must run before any query: it fetches the setting
 * and restriction databases, loads every restriction, and indexes settings by lobby data name and
 * counter incrementers by counter name. Runtime reset and unload events drive Load and Unload, and
 * session events set the Session that value lookups read first.
 */
namespace Cyrotor.Game
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Runtime;
    using Cyrotor.Unity.Session;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class GameSettingManager : Manager, IGameSettingService, IService
    {
        /// <summary>
        /// Prefix for per-competitor registry keys; for slot 3 the color is read from
        /// "GameSettings/Competitors/Slot3/Color" and the faction from ".../Slot3/Faction".
        /// </summary>
        public static readonly StaticString CompetitorSlotRegistryPathPrefix = "GameSettings/Competitors/Slot";
        private Dictionary<StaticString, GameSettingDefinition> gameSettingByLobbyDataName = new Dictionary<StaticString, GameSettingDefinition>();
        /// <summary>
        /// Counter name to every counter incrementer declared under that name across all setting
        /// definitions. Load appends to it and ClearCachedData empties it; a counter condition
        /// counts how many of the listed incrementers currently pass.
        /// </summary>
        private Dictionary<StaticString, List<GameSettingDefinition.CounterIncrementer>> gameSettingsCounterIncrementersByName = new Dictionary<StaticString, List<GameSettingDefinition.CounterIncrementer>>();
        /// <summary>
        /// Scratch list reused by GetCorrectedSettingItemIfConstrainedByOthers, which clears it on
        /// each call, so its contents only describe the setting checked most recently.
        /// </summary>
        private List<GameSettingDefinition.ItemDefinition> cachedAggregatedDisabledSettingItems = new List<GameSettingDefinition.ItemDefinition>();
        private IRuntimeService runtimeService;
        private IDatabase<GameSettingDefinition> settingDefinitionsDatabase;
        private IDatabase<GameSettingRestrictionDefinition> settingRestrictionDefinitionDatabase;
        private ISessionService sessionService;
        /// <summary>
        /// Setting name to the item index chosen when a random value was resolved, so repeated
        /// resolutions of the same setting give the same item until ClearUnrandomizedSettings runs.
        /// </summary>
        private Dictionary<StaticString, int> unrandomizedValues = new Dictionary<StaticString, int>();

        /// <summary>
        /// Coroutine that waits for the runtime and session services before subscribing to their
        /// change events, and only then registers this object as IGameSettingService, so its
        /// handlers are attached before other code can look it up.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            yield return base.BindService<IRuntimeService>();
            yield return base.BindService<IRuntimeService>((IRuntimeService service) =>
            {
                this.runtimeService = service;
            });
            this.runtimeService.RuntimeChange += new EventHandler<RuntimeChangeEventArgs>(this.RuntimeService_RuntimeChange);
            yield return base.BindService<ISessionService>((ISessionService service) =>
            {
                this.sessionService = service;
            });
            this.sessionService.SessionChange += new EventHandler<SessionChangeEventArgs>(this.SessionService_SessionChange);
            Services.AddService<IGameSettingService>(this);
        }

        /// <summary>
        /// Emptying the counter index makes counter conditions find no incrementers, so they are
        /// ignored until Load fills the index again.
        /// </summary>
        public void ClearCachedData()
        {
            this.cachedAggregatedDisabledSettingItems.Clear();
            this.gameSettingsCounterIncrementersByName.Clear();
        }

        public void ClearUnrandomizedSettings()
        {
            this.unrandomizedValues.Clear();
        }

        /// <summary>
        /// True when at least one condition fails. A condition with both GameSettingName and
        /// GameSettingValue fails when the setting's current value differs, ignoring case.
        /// Otherwise it is a counter condition, which fails when more incrementers pass than
        /// CounterLowerEqual allows: CounterLowerEqual 2 with 3 passing incrementers fails. A
        /// condition with neither a name/value pair nor a known counter never fails, and an empty
        /// array returns false.
        /// </summary>
        private bool AnyConditionsInvalid(GameSettingDefinition.GameSettingCondition[] conditions)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!(!string.IsNullOrEmpty(conditions[i].GameSettingName) && !string.IsNullOrEmpty(conditions[i].GameSettingValue)))
                {
                    List<GameSettingDefinition.CounterIncrementer> list;
                    if (!string.IsNullOrEmpty(conditions[i].CounterName) && this.gameSettingsCounterIncrementersByName.TryGetValue(conditions[i].CounterName, out list))
                    {
                        if (this.CountValidConditions(list) > conditions[i].CounterLowerEqual)
                        {
                            return true;
                        }
                    }
                }
                else if (this.GetSettingValueByName(conditions[i].GameSettingName).ToLower() != conditions[i].GameSettingValue.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of AnyConditionsInvalid: true as soon as one condition passes. It uses the same
        /// case-insensitive value match, and a counter condition passes when its count is at most
        /// CounterLowerEqual. Unusable conditions never pass, so an empty array returns false.
        /// </summary>
        private bool AnyConditionValid(GameSettingDefinition.GameSettingCondition[] conditions)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (!(!string.IsNullOrEmpty(conditions[i].GameSettingName) && !string.IsNullOrEmpty(conditions[i].GameSettingValue)))
                {
                    List<GameSettingDefinition.CounterIncrementer> list;
                    if (!string.IsNullOrEmpty(conditions[i].CounterName) && this.gameSettingsCounterIncrementersByName.TryGetValue(conditions[i].CounterName, out list))
                    {
                        if (this.CountValidConditions(list) <= conditions[i].CounterLowerEqual)
                        {
                            return true;
                        }
                    }
                }
                else if (this.GetSettingValueByName(conditions[i].GameSettingName).ToLower() == conditions[i].GameSettingValue.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the incrementers whose own conditions pass. An AND incrementer needs no failing
        /// condition, so one with empty conditions passes. An OR incrementer needs at least one
        /// passing condition. These checks can themselves evaluate counters.
        /// </summary>
        private int CountValidConditions(List<GameSettingDefinition.CounterIncrementer> counterIncrementers)
        {
            int validCount = 0;
            for (int i = 0; i < counterIncrementers.Count; i++)
            {
                // A missing or unknown operator is rewritten to AND on the shared incrementer
                // object, so every later check sees AND.
                if (string.IsNullOrEmpty(counterIncrementers[i].Operator) || ((counterIncrementers[i].Operator.ToUpper() != "AND") && (counterIncrementers[i].Operator.ToUpper() != "OR")))
                {
                    counterIncrementers[i].Operator = "AND";
                }
                if (((counterIncrementers[i].Operator.ToUpper() == "AND") && !this.AnyConditionsInvalid(counterIncrementers[i].GameSettingConditions)) || ((counterIncrementers[i].Operator.ToUpper() == "OR") && this.AnyConditionValid(counterIncrementers[i].GameSettingConditions)))
                {
                    validCount++;
                }
            }
            return validCount;
        }

        /// <summary>
        /// Maps an item name to its corrected name. A name that is not an item of the setting is
        /// logged and replaced by the setting's default name, without checking that default against
        /// restrictions.
        /// </summary>
        private string GetCorrectedSettingValueIfConstrainedByOthers(GameSettingDefinition settingToCheck, string valueToCheck)
        {
            GameSettingDefinition.ItemDefinition itemDefinitionByName = settingToCheck.GetItemDefinitionByName(valueToCheck);
            if (itemDefinitionByName == null)
            {
                Data.LogError("In the GameSettingDefinition '{0}', could not find the ItemDefinition '{1}'", new object[] { settingToCheck.Name, valueToCheck });
                return settingToCheck.DefaultName;
            }
            return this.GetCorrectedSettingItemIfConstrainedByOthers(settingToCheck, itemDefinitionByName).Name;
        }

        /// <summary>
        /// Lobby slot data wins when a session is set and exposes more than slotIndex slots.
        /// Otherwise the registry value under the slot prefix is used, and 0 when that is absent.
        /// </summary>
        public int GetCompetitorColorIndex(int slotIndex)
        {
            if (this.Session != null)
            {
                ILobbySlotProvider provider = this.Session as ILobbySlotProvider;
                if ((provider != null) && (provider.Count > slotIndex))
                {
                    return provider[slotIndex].ColorIndex;
                }
            }
            int colorIndex;
            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue<int>(CompetitorSlotRegistryPathPrefix + slotIndex + "/Color", out colorIndex))
            {
                return colorIndex;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same lookup order as GetCompetitorColorIndex, but a registry faction is kept
        /// only if the MajorFaction database contains it; otherwise "FactionSophons" is returned.
        /// With no registry entry, the runtime registry's DefaultGameSettings faction for the slot
        /// is returned unchecked, and "FactionSophons" when that is missing too.
        /// </summary>
        public StaticString GetCompetitorFactionName(int slotIndex)
        {
            if (this.Session != null)
            {
                ILobbySlotProvider provider = this.Session as ILobbySlotProvider;
                if ((provider != null) && (provider.Count > slotIndex))
                {
                    return provider[slotIndex].FactionName;
                }
            }
            string str;
            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(CompetitorSlotRegistryPathPrefix + slotIndex + "/Faction", out str))
            {
                MajorFaction faction;
                if (Databases.GetDatabase<MajorFaction>(false).TryGetValue(str, out faction))
                {
                    return str;
                }
                return "FactionSophons";
            }
            if (Cyrotor.Unity.Runtime.Runtime.Registry.TryGetValue(string.Format("DefaultGameSettings/Slot{0}/Faction", slotIndex), out str))
            {
                return str;
            }
            return "FactionSophons";
        }

        /// <summary>
        /// Appends to the caller's list, without clearing it, the items of settingToCheck disabled
        /// by each restriction that targets it. Each restriction is keyed by the restricting
        /// setting's current value, read without resolving a random choice. A restricting value
        /// that is not one of that setting's items disables nothing.
        /// </summary>
        public void GetDisabledSettingItemsForSetting(GameSettingDefinition settingToCheck, ref List<GameSettingDefinition.ItemDefinition> disabledSettingItems)
        {
            foreach (GameSettingRestrictionDefinition definition in this.settingRestrictionDefinitionDatabase)
            {
                if (definition.RestrictedSetting == settingToCheck)
                {
                    string settingValue = this.GetSettingValue(definition.RestrictingSetting, false);
                    GameSettingDefinition.ItemDefinition itemDefinitionByName = definition.RestrictingSetting.GetItemDefinitionByName(settingValue);
                    if (itemDefinitionByName != null)
                    {
                        definition.GetDisabledItemsIfRestrictingItemSet(itemDefinitionByName, ref disabledSettingItems);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the shared disabled-items list for the setting. If the proposed item is in that
        /// list, it logs the change and returns the setting's nearest valid item instead; otherwise
        /// it returns the item unchanged.
        /// </summary>
        public GameSettingDefinition.ItemDefinition GetCorrectedSettingItemIfConstrainedByOthers(GameSettingDefinition settingToCheck, GameSettingDefinition.ItemDefinition settingItemToCheck)
        {
            this.cachedAggregatedDisabledSettingItems.Clear();
            this.GetDisabledSettingItemsForSetting(settingToCheck, ref this.cachedAggregatedDisabledSettingItems);
            if (this.cachedAggregatedDisabledSettingItems.Contains(settingItemToCheck))
            {
                GameSettingDefinition.ItemDefinition nearestValidSettingItem = settingToCheck.GetNearestValidSettingItem(settingItemToCheck, this.cachedAggregatedDisabledSettingItems);
                Data.Log("In the SettingDefinition '{0}', the SettingItem '{1}' does not fit restrictions, changing it to the nearest enabled value '{2}'.", new object[] { settingToCheck.Name, settingItemToCheck.Name, nearestValidSettingItem.Name });
                return nearestValidSettingItem;
            }
            return settingItemToCheck;
        }

        /// <summary>
        /// Lazy iterator, so settings are read when it is enumerated rather than when it is called.
        /// For each restriction driven by modifiedSetting, it re-checks the restricted setting's
        /// current value. It yields that setting with its corrected item only when the value
        /// changes, leaving the caller to apply it.
        /// </summary>
        public IEnumerable<KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>> GetCorrectedSettingsItemsIfConstrainedBySetting(GameSettingDefinition modifiedSetting)
        {
            foreach (GameSettingRestrictionDefinition settingRestriction in this.settingRestrictionDefinitionDatabase)
            {
                if (settingRestriction.RestrictingSetting == modifiedSetting)
                {
                    string valueToCheck = this.GetSettingValue(settingRestriction.RestrictedSetting, false);
                    string correctValue = this.GetCorrectedSettingValueIfConstrainedByOthers(settingRestriction.RestrictedSetting, valueToCheck);
                    if (correctValue != valueToCheck)
                    {
                        yield return new KeyValuePair<GameSettingDefinition, GameSettingDefinition.ItemDefinition>(settingRestriction.RestrictedSetting, settingRestriction.RestrictedSetting.GetItemDefinitionByName(correctValue));
                    }
                }
            }
        }

        /// <summary>
        /// An unknown name logs an error and returns an empty string, which never equals a
        /// condition's non-empty value, so equality conditions on that name fail.
        /// </summary>
        private string GetSettingValueByName(string gameSettingName)
        {
            GameSettingDefinition definition;
            if (this.settingDefinitionsDatabase.TryGetValue(gameSettingName, out definition))
            {
                return this.GetSettingValue(definition, false);
            }
            Data.LogError("Could not find the SettingDefinition '{0}'", new object[] { gameSettingName });
            return string.Empty;
        }

        public GameSettingDefinition GetSettingByLobbyDataName(StaticString lobbyDataName)
        {
            GameSettingDefinition definition;
            if (this.gameSettingByLobbyDataName.TryGetValue(lobbyDataName, out definition))
            {
                return definition;
            }
            Data.LogWarning("Could not find any SettingDefinition for LobbyData '{0}'", new object[] { lobbyDataName });
            return null;
        }

        /// <summary>
        /// A null setter means accessible. With no conditions, the setter's Value applies.
        /// Otherwise Value applies when the conditions pass under the operator, and its negation
        /// when they don't. Example: Value false with AND conditions that all match yields false,
        /// while a single mismatch yields true.
        /// </summary>
        public bool GetSettingAccessibility(GameSettingDefinition.AccessibilitySetter accessibilitySetter, GameSettingDefinition settingDefinition)
        {
            if (accessibilitySetter == null)
            {
                return true;
            }
            // Normalizes a missing or unknown operator to AND on the shared setter object.
            if (string.IsNullOrEmpty(accessibilitySetter.Operator) || ((accessibilitySetter.Operator.ToUpper() != "AND") && (accessibilitySetter.Operator.ToUpper() != "OR")))
            {
                accessibilitySetter.Operator = "AND";
            }
            if (accessibilitySetter.GameSettingConditions == null)
            {
                return accessibilitySetter.Value;
            }
            if (((accessibilitySetter.Operator.ToUpper() == "AND") && !this.AnyConditionsInvalid(accessibilitySetter.GameSettingConditions)) || ((accessibilitySetter.Operator.ToUpper() == "OR") && this.AnyConditionValid(accessibilitySetter.GameSettingConditions)))
            {
                return accessibilitySetter.Value;
            }
            return !accessibilitySetter.Value;
        }

        /// <summary>
        /// Source order is session lobby data for the setting's lobby key, then the application
        /// registry at RegistryPath, then EditableValue for editable settings, else DefaultName.
        /// Only when unRandomized is set is a RandomItem value replaced by a concrete item name.
        /// </summary>
        public string GetSettingValue(GameSettingDefinition setting, bool unRandomized = false)
        {
            string str = string.Empty;
            if ((this.Session != null) && this.Session.HasLobbyData(setting.LobbyDataName))
            {
                str = this.Session.GetLobbyData(setting.LobbyDataName);
            }
            else
            {
                string settingValue;
                if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(setting.RegistryPath, out settingValue))
                {
                    str = settingValue;
                }
                else if (setting.IsEditable)
                {
                    str = setting.EditableValue;
                }
                else
                {
                    str = setting.DefaultName;
                }
            }
            if ((str == GameSettingDefinition.RandomItem) && unRandomized)
            {
                int itemIndex;
                // The first resolution picks an index and caches it by setting name. A negative
                // pick is not cached, so the next call picks again.
                if (!this.unrandomizedValues.TryGetValue(setting.Name, out itemIndex))
                {
                    itemIndex = setting.PickRandomItemIndex(setting);
                    if (itemIndex >= 0)
                    {
                        this.unrandomizedValues.Add(setting.Name, itemIndex);
                    }
                }
                // An index outside ItemDefinitions, including a negative pick, yields an empty
                // string rather than RandomItem.
                if ((0 <= itemIndex) && (itemIndex < setting.ItemDefinitions.Length))
                {
                    str = setting.ItemDefinitions[itemIndex].Name;
                }
                else
                {
                    str = string.Empty;
                }
            }
            return str;
        }

        public bool IsLobbyDataASetting(StaticString lobbyDataName)
        {
            return this.gameSettingByLobbyDataName.ContainsKey(lobbyDataName);
        }

        public bool IsSettingEnabled(GameSettingDefinition settingDefinition)
        {
            return this.GetSettingAccessibility(settingDefinition.EnableSetter, settingDefinition);
        }

        public bool IsSettingVisible(GameSettingDefinition settingDefinition)
        {
            return this.GetSettingAccessibility(settingDefinition.VisibleSetter, settingDefinition);
        }

        /// <summary>
        /// Must run before any query. It fetches both databases and loads each restriction so its
        /// setting references and disabled-item maps exist, then indexes the settings.
        /// Dictionary.Add throws if two settings share a LobbyDataName.
        /// </summary>
        public void Load()
        {
            this.settingDefinitionsDatabase = Databases.GetDatabase<GameSettingDefinition>(true);
            this.settingRestrictionDefinitionDatabase = Databases.GetDatabase<GameSettingRestrictionDefinition>(true);
            foreach (GameSettingRestrictionDefinition item in this.settingRestrictionDefinitionDatabase)
            {
                item.Load();
            }
            this.gameSettingByLobbyDataName.Clear();
            foreach (GameSettingDefinition settingDefinition in this.settingDefinitionsDatabase)
            {
                this.gameSettingByLobbyDataName.Add(settingDefinition.LobbyDataName, settingDefinition);
                if (settingDefinition.CounterIncrementers != null)
                {
                    // Incrementers are appended to any list already present, so settings that
                    // reuse a counter name share one list.
                    for (int i = 0; i < settingDefinition.CounterIncrementers.Length; i++)
                    {
                        StaticString counterName = settingDefinition.CounterIncrementers[i].CounterName;
                        if (!this.gameSettingsCounterIncrementersByName.ContainsKey(counterName))
                        {
                            this.gameSettingsCounterIncrementersByName.Add(counterName, new List<GameSettingDefinition.CounterIncrementer>());
                        }
                        this.gameSettingsCounterIncrementersByName[counterName].Add(settingDefinition.CounterIncrementers[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Reset reloads everything and Unload drops references; other actions are ignored.
        /// </summary>
        private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
        {
            switch (e.Action)
            {
                case RuntimeChangeAction.Reset:
                    this.Load();
                    break;

                case RuntimeChangeAction.Unload:
                    this.Unload();
                    break;
            }
        }

        /// <summary>
        /// Only New and Leaved change Session; other actions keep the current one.
        /// </summary>
        private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
        {
            switch (e.Action)
            {
                case SessionChangeAction.New:
                    this.Session = e.Session;
                    break;

                case SessionChangeAction.Leaved:
                    this.Session = null;
                    break;
            }
        }

        /// <summary>
        /// Afterwards both databases are null, so queries that read them need another Load. Counter
        /// incrementers and unrandomized choices stay until their own clear methods run.
        /// </summary>
        public void Unload()
        {
            foreach (GameSettingRestrictionDefinition definition in this.settingRestrictionDefinitionDatabase)
            {
                definition.Unload();
            }
            this.gameSettingByLobbyDataName.Clear();
            this.settingDefinitionsDatabase = null;
            this.settingRestrictionDefinitionDatabase = null;
        }

        /// <summary>
        /// Runs only on the host. For every setting whose lobby data is still RandomItem, it writes
        /// a concrete item name back to the lobby. Settings with no lobby data are left alone.
        /// </summary>
        public void UnrandomizedSettings()
        {
            if ((this.Session != null) && this.Session.IsHosting)
            {
                foreach (KeyValuePair<StaticString, GameSettingDefinition> pair in this.gameSettingByLobbyDataName)
                {
                    StaticString key = pair.Key;
                    GameSettingDefinition definition = pair.Value;
                    if (this.Session.HasLobbyData(key))
                    {
                        if (this.Session.GetLobbyData(key) == GameSettingDefinition.RandomItem)
                        {
                            string resolvedValue = this.GetSettingValue(pair.Value, true);
                            this.Session.SetLobbyData(key, resolvedValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set only by session change events. It is null outside a session, which makes value
        /// lookups fall back to the registry and defaults.
        /// </summary>
        private Session Session { get; set; }
    }
}
