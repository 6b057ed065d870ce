/*
 * Describes, from XML data, how the chosen item of one setting disables items of another. Each
 * RestrictionSet lists If values of the restricting setting and Disable values of the restricted
 * setting. Load resolves both setting names through the GameSettingDefinition database and turns
 * every value into an item definition. It then builds a map from each restricting item to the
 * items it disables. GetDisabledItemsIfRestrictingItemSet reads that map, so Load must run first;
 * Unload releases the resolved references.
 */
namespace Cyrotor.Game
{
    using Cyrotor;
    using Cyrotor.Unity.Framework;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class GameSettingRestrictionDefinition : DatatableElement
    {
        public GameSettingDefinition RestrictedSetting;
        public GameSettingDefinition RestrictingSetting;
        /// <summary>
        /// Restricting item to disabled items of the restricted setting. Sets that share a
        /// restricting item have their disabled lists concatenated, so a list can hold the same
        /// item more than once.
        /// </summary>
        private Dictionary<GameSettingDefinition.ItemDefinition, List<GameSettingDefinition.ItemDefinition>> disabledItemsByRestrictingItem = new Dictionary<GameSettingDefinition.ItemDefinition, List<GameSettingDefinition.ItemDefinition>>();

        /// <summary>
        /// Adds the disabled items for restrictingItem to the caller's list, skipping any already
        /// there; an item with no entry adds nothing. Example: with the map entry A to [X, Y] and a
        /// list already holding Y, the list ends as [Y, X].
        /// </summary>
        public void GetDisabledItemsIfRestrictingItemSet(GameSettingDefinition.ItemDefinition restrictingItem, ref List<GameSettingDefinition.ItemDefinition> aggregatedDisabledItems)
        {
            Data.AssertNotNull(aggregatedDisabledItems);
            List<GameSettingDefinition.ItemDefinition> list;
            if (this.disabledItemsByRestrictingItem.TryGetValue(restrictingItem, out list))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (!aggregatedDisabledItems.Contains(list[i]))
                    {
                        aggregatedDisabledItems.Add(list[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the map untouched when there are no restriction sets, when either setting name
        /// fails to resolve, or when either setting has no items. Every case except the last is
        /// logged.
        /// </summary>
        public void Load()
        {
            if (this.RestrictionSets == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Data, "In GameSettingRestrictionDefinition '{0}', no RestrictionSet has been found", new object[] { this.Name });
            }
            else
            {
                IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>(true);
                if (!database.TryGetValue(this.RestrictingSettingName, out this.RestrictingSetting))
                {
                    Data.LogError("In GameSettingRestrictionDefinition '{0}', could not resolve the restricting GameSettingDefinition '{1}'", new object[] { this.Name, this.RestrictingSettingName });
                }
                else if (!database.TryGetValue(this.RestrictedSettingName, out this.RestrictedSetting))
                {
                    Data.LogError("In GameSettingRestrictionDefinition '{0}', could not resolve the restricted GameSettingDefinition '{1}'", new object[] { this.Name, this.RestrictedSettingName });
                }
                else if ((this.RestrictingSetting.ItemDefinitions != null) && (this.RestrictedSetting.ItemDefinitions != null))
                {
                    for (int i = 0; i < this.RestrictionSets.Length; i++)
                    {
                        // Each set is loaded before its lists are read, since its Load creates
                        // them.
                        this.RestrictionSets[i].Load(this, this.RestrictingSetting, this.RestrictedSetting);
                        for (int j = 0; j < this.RestrictionSets[i].RestrictingSettingItems.Count; j++)
                        {
                            GameSettingDefinition.ItemDefinition key = this.RestrictionSets[i].RestrictingSettingItems[j];
                            if (!this.disabledItemsByRestrictingItem.ContainsKey(key))
                            {
                                // A copy is stored, so later AddRange calls for the same key don't
                                // change the set's own list.
                                this.disabledItemsByRestrictingItem.Add(key, new List<GameSettingDefinition.ItemDefinition>(this.RestrictionSets[i].DisabledSettingItems));
                            }
                            else
                            {
                                this.disabledItemsByRestrictingItem[key].AddRange(this.RestrictionSets[i].DisabledSettingItems);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nulls the set lists and setting references; the restricting-item map is kept.
        /// </summary>
        public void Unload()
        {
            if (this.RestrictionSets != null)
            {
                for (int i = 0; i < this.RestrictionSets.Length; i++)
                {
                    this.RestrictionSets[i].Unload();
                }
            }
            this.RestrictingSetting = null;
            this.RestrictedSetting = null;
        }

        [XmlElement(ElementName="RestrictionSet", Type=typeof(RestrictionSet))]
        public RestrictionSet[] RestrictionSets { get; set; }

        [XmlAttribute("RestrictedSetting")]
        public string RestrictedSettingName { get; set; }

        [XmlAttribute("RestrictingSetting")]
        public string RestrictingSettingName { get; set; }

        /// <summary>
        /// One If/Disable group: when the restricting setting holds any of the If values, every
        /// Disable value of the restricted setting is unavailable.
        /// </summary>
        public class RestrictionSet
        {
            [XmlIgnore]
            public GameSettingRestrictionDefinition GameSettingRestriction;

            [XmlIgnore]
            public List<GameSettingDefinition.ItemDefinition> DisabledSettingItems { get; private set; }

            [XmlElement(ElementName="Disable", Type=typeof(RestrictionValue))]
            public RestrictionValue[] DisabledValues { get; set; }

            [XmlIgnore]
            public List<GameSettingDefinition.ItemDefinition> RestrictingSettingItems { get; private set; }

            [XmlElement(ElementName="If", Type=typeof(RestrictionValue))]
            public RestrictionValue[] RestrictingValues { get; set; }

            /// <summary>
            /// Rebuilds both lists from scratch. If either the If or the Disable elements are
            /// missing, both lists stay empty. Values not found among the matching setting's items
            /// are logged and dropped.
            /// </summary>
            public void Load(GameSettingRestrictionDefinition gameSettingRestriction, GameSettingDefinition restrictingSetting, GameSettingDefinition restrictedSetting)
            {
                this.GameSettingRestriction = gameSettingRestriction;
                this.RestrictingSettingItems = new List<GameSettingDefinition.ItemDefinition>();
                this.DisabledSettingItems = new List<GameSettingDefinition.ItemDefinition>();
                if ((this.RestrictingValues != null) && (this.DisabledValues != null))
                {
                    for (int i = 0; i < this.RestrictingValues.Length; i++)
                    {
                        GameSettingDefinition.ItemDefinition itemDefinitionByName = restrictingSetting.GetItemDefinitionByName(this.RestrictingValues[i].Value);
                        if (itemDefinitionByName != null)
                        {
                            this.RestrictingSettingItems.Add(itemDefinitionByName);
                        }
                        else
                        {
                            Data.LogError("In GameSettingRestrictionDefinition '{0}', could not find condition value '{1}' for restricting setting '{2}'", new object[] { this.GameSettingRestriction.Name, this.RestrictingValues[i].Value, restrictingSetting.Name });
                        }
                    }
                    for (int j = 0; j < this.DisabledValues.Length; j++)
                    {
                        GameSettingDefinition.ItemDefinition disabledItemDefinition = restrictedSetting.GetItemDefinitionByName(this.DisabledValues[j].Value);
                        if (disabledItemDefinition != null)
                        {
                            this.DisabledSettingItems.Add(disabledItemDefinition);
                        }
                        else
                        {
                            Data.LogError("In GameSettingRestrictionDefinition '{0}', could not find disabled value '{1}' for restricted setting '{2}'", new object[] { this.GameSettingRestriction.Name, this.DisabledValues[j].Value, restrictedSetting.Name });
                        }
                    }
                }
            }

            public void Unload()
            {
                this.GameSettingRestriction = null;
                this.RestrictingSettingItems = null;
                this.DisabledSettingItems = null;
            }
        }

        /// <summary>
        /// Carries one Value attribute that names an item of the related setting.
        /// </summary>
        public class RestrictionValue
        {
            [XmlAttribute("Value")]
            public string Value { get; set; }
        }
    }
}
