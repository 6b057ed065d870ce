/*
 * Describes the new-game setup window as data read from XML. Category elements give a name, a
 * size, a SettingPrefabStyle and a banner flag. Each holds Entry elements plus
 * AdvancedSettingsGroup elements, whose entries reuse the same NewGameEntry type. Each entry names
 * a setting through a StaticString, picks a control type and a prefab, sets how visible the
 * setting stays once in game, and may carry extra Name/Value pairs.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using System;
using System.ComponentModel;

public class NewGameScreenGuiElement : WindowGuiElement
{
	public NewGameScreenGuiElement() : base()
	{
	}

	[System.Xml.Serialization.XmlElement(ElementName = "Category", Type = typeof(Category))]
	public Category[] Categories
	{
		get;
		set;
	}

	public class Category
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// DefaultValue only stops the serializer from writing 40; under XmlSerializer a missing
		/// Width attribute still reads as 0, not 40, and the same holds for Height.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(40)]
		public int Width
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(40)]
		public int Height
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(NewGameScreenGuiElement.SettingPrefabStyle.Standard)]
		public NewGameScreenGuiElement.SettingPrefabStyle SettingStyle
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlAttribute]
		[DefaultValue(false)]
		public bool WithBanner
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlElement(ElementName = "Entry", Type = typeof(Category.NewGameEntry))]
		public Category.NewGameEntry[] Entries
		{
			get;
			set;
		}

		[System.Xml.Serialization.XmlElement(ElementName = "AdvancedSettingsGroup", Type = typeof(Category.AdvancedSettingsGroup))]
		public Category.AdvancedSettingsGroup[] AdvancedSettingsGroups
		{
			get;
			set;
		}

		public class NewGameEntry
		{
			[System.Xml.Serialization.XmlIgnore]
			public StaticString Name
			{
				get;
				set;
			}

			/// <summary>
			/// XML sees a plain string attribute named Name; the getter and setter convert it to
			/// and from the StaticString in Name.
			/// </summary>
			[System.Xml.Serialization.XmlAttribute("Name")]
			public string XmlSerializableName
			{
				get
				{
					return this.Name;
				}
				set
				{
					this.Name = value;
				}
			}

			[System.Xml.Serialization.XmlAttribute]
			public Gui.ControlType Type
			{
				get;
				set;
			}

			/// <summary>
			/// Invisible is the enum's first value, so entries with that value are written without
			/// this attribute, and a missing attribute reads back as Invisible.
			/// </summary>
			[System.Xml.Serialization.XmlAttribute]
			[DefaultValue(Category.NewGameEntry.InGameVisibility.Invisible)]
			public Category.NewGameEntry.InGameVisibility VisibleInGame
			{
				get;
				set;
			}

			/// <summary>
			/// Read from the Prefab attribute.
			/// </summary>
			[System.Xml.Serialization.XmlAttribute("Prefab")]
			public string PrefabPath
			{
				get;
				set;
			}

			/// <summary>
			/// Each ExtraValue child element adds one Name/Value pair, in file order.
			/// </summary>
			[System.Xml.Serialization.XmlElement(ElementName = "ExtraValue", Type = typeof(Category.NewGameEntry.ExtraValue))]
			public Category.NewGameEntry.ExtraValue[] ExtraValues
			{
				get;
				set;
			}

			public class ExtraValue
			{
				[System.Xml.Serialization.XmlAttribute]
				public string Name
				{
					get;
					set;
				}

				[System.Xml.Serialization.XmlAttribute]
				public string Value
				{
					get;
					set;
				}
			}

			public enum InGameVisibility
			{
				Invisible,
				ReadOnly,
				Editable
			}
		}

		public class AdvancedSettingsGroup
		{
			[System.Xml.Serialization.XmlAttribute]
			public string Name
			{
				get;
				set;
			}

			/// <summary>
			/// Grouped entries use the same Entry element name and NewGameEntry type as a
			/// category's top-level entries, so both are read the same way.
			/// </summary>
			[System.Xml.Serialization.XmlElement(ElementName = "Entry", Type = typeof(Category.NewGameEntry))]
			public Category.NewGameEntry[] Entries
			{
				get;
				set;
			}
		}
	}

	public enum SettingPrefabStyle
	{
		Standard,
		Compact
	}
}
