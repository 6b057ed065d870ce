/*
 * Lists sound definitions read from XML Sound elements. The indexers return the whole first
 * definition whose Type matches, or null when none does, so callers must check the result.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
	public class GuiElementSoundCollection
	{
		/// <summary>
		/// Being a class rather than a struct, it lets the indexers return null for a missing type.
		/// </summary>
		public class SoundDefinition
		{
			[XmlAttribute("EventName")]
			public string EventName;
			[XmlIgnore]
			public StaticString Type;
			/// <summary>
			/// With DefaultValue(false), XmlSerializer omits the IsMusic attribute when writing a
			/// false value, and the field reads as false when the attribute is absent.
			/// </summary>
			[DefaultValue(false), XmlAttribute("IsMusic")]
			public bool IsMusic;
			[XmlAttribute("Type")]
			public string XmlSerializableType
			{
				get
				{
					return (string)this.Type;
				}
				set
				{
					this.Type = (StaticString)value;
				}
			}
		}
		[XmlElement("Sound")]
		public GuiElementSoundCollection.SoundDefinition[] SoundDefinitions
		{
			get;
			set;
		}
		public GuiElementSoundCollection.SoundDefinition this[StaticString value]
		{
			get
			{
				if (this.SoundDefinitions != null)
				{
					for (int i = 0; i < this.SoundDefinitions.Length; i++)
					{
						if (this.SoundDefinitions[i].Type == value)
						{
							return this.SoundDefinitions[i];
						}
					}
				}
				return null;
			}
		}
		public GuiElementSoundCollection.SoundDefinition this[string value]
		{
			get
			{
				if (this.SoundDefinitions != null)
				{
					for (int i = 0; i < this.SoundDefinitions.Length; i++)
					{
						if (this.SoundDefinitions[i].Type == (StaticString)value)
						{
							return this.SoundDefinitions[i];
						}
					}
				}
				return null;
			}
		}
	}
}
