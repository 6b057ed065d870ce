/*
 * Holds a GuiElement's icon definitions read from XML Icon elements. It looks up a path by size,
 * or gives a default path when no size is named; a missing entry gives an empty string.
 */
using System.Xml.Serialization;
using UnityEngine;
namespace Cyrotor.Unity.Gui
{
	public class GuiElementIconCollection
	{
		public struct IconDefinition
		{
			[XmlIgnore]
			public StaticString Size;
			[XmlAttribute("Path")]
			public string Path;
			[XmlAttribute("Size")]
			public string XmlSerializableSize
			{
				get
				{
					return (string)this.Size;
				}
				set
				{
					this.Size = (StaticString)value;
				}
			}
		}
		/// <summary>
		/// Null when the DefaultSize attribute is absent or empty; the getter turns null back into
		/// an empty string.
		/// </summary>
		private StaticString defaultSize;
		[XmlAttribute("DefaultSize")]
		public string XmlSerializableDefaultSize
		{
			get
			{
				if (this.defaultSize != null)
				{
					return this.defaultSize.ToString();
				}
				return string.Empty;
			}
			set
			{
				this.defaultSize = null;
				if (!string.IsNullOrEmpty(value))
				{
					this.defaultSize = (StaticString)value;
				}
			}
		}
		/// <summary>
		/// Returns the first icon whose size matches DefaultSize, else the first icon of all, else
		/// empty. For icons Small then Large with DefaultSize Large, it returns the Large path.
		/// </summary>
		public string Default
		{
			get
			{
				if (this.IconDefinitions != null && this.IconDefinitions.Length > 0)
				{
					if (!StaticString.IsNullOrEmpty(this.defaultSize))
					{
						for (int i = 0; i < this.IconDefinitions.Length; i++)
						{
							if (this.IconDefinitions[i].Size == this.defaultSize)
							{
								return this.IconDefinitions[i].Path;
							}
						}
					}
					return this.IconDefinitions[0].Path;
				}
				return string.Empty;
			}
		}
		[XmlElement("Icon")]
		public GuiElementIconCollection.IconDefinition[] IconDefinitions
		{
			get;
			set;
		}
		/// <summary>
		/// Linear scan in array order, so with duplicate sizes the first one wins; the string
		/// overload below does the same after converting the key.
		/// </summary>
		public string this[StaticString value]
		{
			get
			{
				if (this.IconDefinitions != null)
				{
					for (int i = 0; i < this.IconDefinitions.Length; i++)
					{
						if (this.IconDefinitions[i].Size == value)
						{
							return this.IconDefinitions[i].Path;
						}
					}
				}
				return string.Empty;
			}
		}
		public string this[string value]
		{
			get
			{
				if (this.IconDefinitions != null)
				{
					for (int i = 0; i < this.IconDefinitions.Length; i++)
					{
						if (this.IconDefinitions[i].Size == (StaticString)value)
						{
							return this.IconDefinitions[i].Path;
						}
					}
				}
				return string.Empty;
			}
		}
	}
}
