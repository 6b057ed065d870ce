/*
 * Holds one game setting loaded from XML: its value type, default item, editability, selectable
 * items, and rules that raise counters or set visibility and enabled state. Wrapper string
 * properties turn XML attribute text into typed values such as bool, int, Type and StaticString,
 * and fall back to a fixed value when the text can't be parsed. After loading, PostDeserialization
 * checks the item list. At runtime, helpers find an item by name, find a nearby allowed
 * replacement, or draw a random concrete item, and ApplyRecommendedSettings writes each
 * recommended item into the session's lobby data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Xml.Serialization;
public class GameSettingDefinition : DatatableElement
{
	/// <summary>
	/// Read from an IncrementCount element: a counter name, an operator string and any number of If
	/// conditions.
	/// </summary>
	public class CounterIncrementer
	{
		[XmlIgnore]
		public StaticString CounterName
		{
			get;
			protected set;
		}

		[XmlAttribute("Name")]
		public string XmlSerializableCounterName
		{
			get
			{
				return CounterName;
			}
			set
			{
				// Assigning converts the string through StaticString, and the getter converts it
				// back, so XML round-trips the name.
				CounterName = value;
			}
		}

		[XmlAttribute("Operator")]
		public string Operator
		{
			get;
			set;
		}

		[XmlElement(ElementName = "If", Type = typeof(GameSettingCondition))]
		public GameSettingCondition[] GameSettingConditions
		{
			get;
			set;
		}

		public override string ToString()
		{
			return $"{GetType().Name} - {CounterName} = {GameSettingConditions}";
		}
	}

	/// <summary>
	/// Used for both the Visible and Enable elements; Value is the state given, and
	/// GameSettingConditions holds the If elements.
	/// </summary>
	public class AccessibilitySetter
	{
		[XmlIgnore]
		public bool Value
		{
			get;
			protected set;
		}

		[XmlAttribute("Value")]
		public string XmlSerializableValue
		{
			get
			{
				return Value.ToString();
			}
			set
			{
				// Text that bool.TryParse rejects, such as "yes" or a missing attribute, sets
				// Value to false; "true" and "True" both parse.
				bool result = false;
				if (bool.TryParse(value, out result))
				{
					Value = result;
				}
				else
				{
					Value = false;
				}
			}
		}

		[XmlAttribute("Operator")]
		public string Operator
		{
			get;
			set;
		}

		[XmlElement(ElementName = "If", Type = typeof(GameSettingCondition))]
		public GameSettingCondition[] GameSettingConditions
		{
			get;
			set;
		}

		public override string ToString()
		{
			return $"{GetType().Name} - Accessibility = {Value} if {GameSettingConditions}";
		}
	}

	/// <summary>
	/// A condition either compares a named setting with Value or tests a counter against
	/// LowerEqual; ToString checks the setting form first.
	/// </summary>
	public class GameSettingCondition
	{
		[XmlAttribute("GameSetting")]
		public string GameSettingName
		{
			get;
			set;
		}

		[XmlAttribute("Value")]
		public string GameSettingValue
		{
			get;
			set;
		}

		[XmlAttribute("Count")]
		public string CounterName
		{
			get;
			set;
		}

		[XmlIgnore]
		public int CounterLowerEqual
		{
			get;
			set;
		}

		[XmlAttribute("LowerEqual")]
		public string XmlSerializableCountLowerEqual
		{
			get
			{
				return CounterLowerEqual.ToString();
			}
			set
			{
				// A missing or non-numeric LowerEqual becomes int.MaxValue, so a "<=" test against
				// it passes for any int count.
				int result = 0;
				if (int.TryParse(value, out result))
				{
					CounterLowerEqual = result;
				}
				else
				{
					CounterLowerEqual = int.MaxValue;
				}
			}
		}

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(GameSettingName))
			{
				return $"{GetType().Name} - {GameSettingName} == {GameSettingValue}";
			}
			if (!string.IsNullOrEmpty(CounterName))
			{
				return $"{GetType().Name} - {CounterName} <= {CounterLowerEqual}";
			}
			return base.ToString();
		}
	}

	/// <summary>
	/// One selectable choice of a setting; its Name is also the value that gets stored and parsed.
	/// </summary>
	public class ItemDefinition : DatatableElement
	{
		public class KeyValuePair
		{
			[XmlAttribute("Key")]
			public string Key
			{
				get;
				set;
			}

			[XmlText]
			public string Value
			{
				get;
				set;
			}
		}
		[XmlElement(ElementName = "KeyValuePair", Type = typeof(KeyValuePair))]
		public KeyValuePair[] KeyValuePairs
		{
			get;
			set;
		}

		[DefaultValue(false)]
		[XmlAttribute]
		public bool IsRecommended
		{
			get;
			set;
		}

		/// <summary>
		/// Parses Name into dataType, using Enum.Parse for enums and Convert.ChangeType for other
		/// types; for example, Name "12" with typeof(int) gives a boxed 12. Any exception is logged
		/// and yields null.
		/// </summary>
		public object GetValueAsObject(Type dataType)
		{
			try
			{
				if (dataType.IsEnum)
				{
					return Enum.Parse(dataType, Name.ToString());
				}
				return Convert.ChangeType(Name.ToString(), dataType);
			}
			catch (Exception exception)
			{
				Gui.Log("Exception {0}", exception.Message);
				return null;
			}
		}

		/// <summary>
		/// Returns false only when the content service managed to check the name against Setting
		/// restrictions and reported it as not allowed; if the check itself doesn't succeed, the
		/// item counts as valid.
		/// </summary>
		public bool IsValid(out FailureInfo failureInfo)
		{
			IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
			bool allowed = false;
			if (service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Setting, Name, out allowed, out failureInfo) && !allowed)
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return $"{GetType().Name} - {Name}";
		}
	}

	public static class Registers
	{
		/// <summary>
		/// Evaluates to "GameSettings/Game/TutorialMode", the same form RegistryPath builds from a
		/// setting name.
		/// </summary>
		public static StaticString TutorialMode = new StaticString(RegistryPathPrefix + "/TutorialMode");
	}

	/// <summary>
	/// Item name that marks a "pick at random" choice; PickRandomItemIndex avoids returning it when
	/// it can.
	/// </summary>
	public static readonly StaticString RandomItem = "Random";

	public static readonly StaticString RecommendedFaction = "FactionSophons";

	public static readonly StaticString RegistryPathPrefix = "GameSettings/Game";

	private Type privateDataType;

	[XmlIgnore]
	public Type DataType
	{
		get
		{
			// An unset type reads as string, so DataType never returns null.
			if (privateDataType != null)
			{
				return privateDataType;
			}
			return typeof(string);
		}
		set
		{
			privateDataType = value;
		}
	}

	[XmlAttribute("Type")]
	public string XmlSerializableType
	{
		get
		{
			return DataType.ToString();
		}
		set
		{
			// Only the shorthand names are matched without regard to case; any other text goes
			// unchanged to Type.GetType, which needs a resolvable type name such as "System.Int32"
			// and gives null otherwise, leading to the warning and a string fallback.
			string text = value.ToLower();
			if (text == "string")
			{
				DataType = typeof(string);
			}
			else if (text == "int")
			{
				DataType = typeof(int);
			}
			else if (text == "bool")
			{
				DataType = typeof(bool);
			}
			else
			{
				DataType = Type.GetType(value);
			}
			if (DataType == null)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Framework, "Data type '{0}' could not be resolved, defaulting to string.", value);
				DataType = typeof(string);
			}
		}
	}

	[XmlIgnore]
	public ItemDefinition Default
	{
		// With no items the result is null; with a DefaultName, it is the first item whose name
		// matches, or null if none does; otherwise it is the first item.
		get
		{
			if (ItemDefinitions == null)
			{
				return null;
			}
			if (!StaticString.IsNullOrEmpty(DefaultName))
			{
				return ItemDefinitions.FirstOrDefault((ItemDefinition iterator) => iterator.Name == DefaultName);
			}
			return ItemDefinitions[0];
		}
	}

	[XmlIgnore]
	public StaticString DefaultName
	{
		get;
		protected set;
	}

	[XmlAttribute("Default")]
	public string XmlSerializableDefaultName
	{
		get
		{
			return DefaultName;
		}
		set
		{
			DefaultName = value;
		}
	}

	[XmlIgnore]
	public bool IsEditable
	{
		get;
		protected set;
	}

	[XmlAttribute("IsEditable")]
	public string XmlSerializableIsEditable
	{
		get
		{
			return IsEditable.ToString();
		}
		set
		{
			bool result = false;
			if (bool.TryParse(value, out result))
			{
				IsEditable = result;
			}
			else
			{
				IsEditable = false;
			}
		}
	}

	[XmlIgnore]
	public bool SaveInRegistry => true;

	[XmlIgnore]
	public bool SessionSpecific
	{
		get
		{
			// Parsed again on each read from the raw attribute; an absent or unparseable attribute
			// means false.
			bool result = false;
			if (bool.TryParse(XmlSerializableSessionSpecific, out result))
			{
				return result;
			}
			return false;
		}
	}

	[XmlAttribute("SessionSpecific")]
	public string XmlSerializableSessionSpecific
	{
		get;
		set;
	}

	[XmlElement]
	public string EditableValue
	{
		get;
		set;
	}

	[DefaultValue(false)]
	[XmlAttribute("NotNullOrEmpty")]
	public bool NotNullOrEmpty
	{
		get;
		set;
	}

	[XmlElement(ElementName = "IncrementCount", Type = typeof(CounterIncrementer))]
	public CounterIncrementer[] CounterIncrementers
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Visible", Type = typeof(AccessibilitySetter))]
	public AccessibilitySetter VisibleSetter
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Enable", Type = typeof(AccessibilitySetter))]
	public AccessibilitySetter EnableSetter
	{
		get;
		set;
	}

	[XmlElement(ElementName = "ItemDefinition", Type = typeof(ItemDefinition))]
	public ItemDefinition[] ItemDefinitions
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString LobbyDataName => Name.ToString().ToLowerInvariant();

	/// <summary>
	/// For example, Name "Difficulty" gives "GameSettings/Game/Difficulty"; subclasses may override
	/// it.
	/// </summary>
	[XmlIgnore]
	public virtual string RegistryPath => RegistryPathPrefix + "/" + Name;

	/// <summary>
	/// For each setting that has items, the first item marked recommended is written to lobby data
	/// and the rest are ignored because of the break. Afterwards, the recommended faction is
	/// requested only if the faction database contains it.
	/// </summary>
	public static void ApplyRecommendedSettings()
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		Game.AssertNotNull(sessionService.Session);
		IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>();
		Game.AssertNotNull(database);
		foreach (GameSettingDefinition item in database)
		{
			if (item.ItemDefinitions == null)
			{
				continue;
			}
			for (int i = 0; i < item.ItemDefinitions.Length; i++)
			{
				ItemDefinition itemDefinition = item.ItemDefinitions[i];
				if (itemDefinition.IsRecommended)
				{
					sessionService.Session.SetLobbyData(item.LobbyDataName, itemDefinition.Name);
					break;
				}
			}
		}
		IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>();
		MajorFaction majorFaction;
		if (majorFactionDatabase.TryGetValue(RecommendedFaction, out majorFaction))
		{
			SessionHelper.RequestChangeFaction(sessionService.Session as Session, 0, majorFaction);
		}
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Editable settings may have no items; a non-editable setting without items is logged and
		// skips the recommended check.
		if (!IsEditable && ItemDefinitions == null)
		{
			Data.LogError("In GameSettingDefinition '{0}', could not find any ItemDefinition", Name);
			return;
		}
		// Only reports the problem: a second recommended item logs one error and stops the scan,
		// and nothing is changed.
		bool hasRecommendedItem = false;
		if (ItemDefinitions != null)
		{
			for (int i = 0; i < ItemDefinitions.Length; i++)
			{
				if (ItemDefinitions[i].IsRecommended)
				{
					if (hasRecommendedItem)
					{
						Data.LogError("{0} has several recommended settings??", Name);
						break;
					}
					hasRecommendedItem = true;
				}
			}
		}
	}

	public override string ToString()
	{
		return $"{GetType().Name} - {Name}";
	}

	/// <summary>
	/// Linear search by name; the warning is logged only when items exist but none match, and both
	/// cases return null.
	/// </summary>
	public ItemDefinition GetItemDefinitionByName(StaticString itemDefinitionName)
	{
		if (ItemDefinitions != null)
		{
			for (int i = 0; i < ItemDefinitions.Length; i++)
			{
				if (ItemDefinitions[i].Name == itemDefinitionName)
				{
					return ItemDefinitions[i];
				}
			}
			Data.LogWarning("In GameSettingDefinition '{0}', could not resolve the ItemDefinition '{1}'", Name, itemDefinitionName.ToString());
		}
		return null;
	}

	/// <summary>
	/// Searches forward first, then backward, skipping disabled items; the invalid item itself is
	/// never returned. For example, with items A, B, C, D, invalid B and disabled {C}, the result
	/// is D; with disabled {C, D}, it is A. An item not in the array returns null without logging.
	/// </summary>
	public ItemDefinition GetNearestValidSettingItem(ItemDefinition invalidSettingItem, List<ItemDefinition> disabledSettingItems)
	{
		if (ItemDefinitions == null || ItemDefinitions.Length == 0)
		{
			return null;
		}
		int invalidIndex = Array.IndexOf(ItemDefinitions, invalidSettingItem);
		if (invalidIndex == -1)
		{
			return null;
		}
		for (int i = invalidIndex + 1; i < ItemDefinitions.Length; i++)
		{
			if (!disabledSettingItems.Contains(ItemDefinitions[i]))
			{
				return ItemDefinitions[i];
			}
		}
		for (int j = invalidIndex - 1; j >= 0; j--)
		{
			if (!disabledSettingItems.Contains(ItemDefinitions[j]))
			{
				return ItemDefinitions[j];
			}
		}
		Diagnostics.LogError("In the SettingDefinition '{0}', the SettingItem '{1}' does not fit restrictions, but we couldn't find a better setting item.", Name, invalidSettingItem.Name);
		return null;
	}

	public int PickRandomItemIndex(GameSettingDefinition setting)
	{
		if (ItemDefinitions == null || ItemDefinitions.Length == 0)
		{
			return -1;
		}
		StaticString drawnName = RandomItem;
		int result = -1;
		// Random.Range excludes its upper bound, so every index is possible; a list of 3 items
		// allows up to 6 draws before the loop gives up.
		int maxDraws = 2 * ItemDefinitions.Length;
		int drawCount = 0;
		while (drawCount < maxDraws && drawnName == RandomItem)
		{
			result = UnityEngine.Random.Range(0, ItemDefinitions.Length);
			drawnName = ItemDefinitions[result].Name;
			drawCount++;
		}
		// Once every draw is used up, the first non-Random index from the start is returned, even
		// if the last draw had already hit one; if every item is named Random, the last drawn
		// index is returned.
		if (drawCount == maxDraws)
		{
			for (int i = 0; i < ItemDefinitions.Length; i++)
			{
				if (ItemDefinitions[i].Name != RandomItem)
				{
					return i;
				}
			}
		}
		return result;
	}
}
