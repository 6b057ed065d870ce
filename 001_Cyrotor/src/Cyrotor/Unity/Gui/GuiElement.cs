/*
 * GUI entry loaded from XML with a name, title, description and icon set. After loading,
 * PostDeserialization upper-cases the icon paths, and Clone gives a shallow copy.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Gui
{
	public class GuiElement : IDatatableElement, ICloneable
	{
		[XmlIgnore]
		public virtual StaticString Name
		{
			get;
			protected set;
		}
		[XmlElement("Title")]
		public string Title
		{
			get;
			set;
		}
		[XmlElement("Description")]
		public string Description
		{
			get;
			set;
		}
		[XmlElement("Icons")]
		public GuiElementIconCollection Icons
		{
			get;
			set;
		}
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (string)this.Name;
			}
			set
			{
				this.Name = (StaticString)value;
			}
		}
		public GuiElement()
		{
			this.Icons = new GuiElementIconCollection();
		}
		public virtual void PostDeserialization()
		{
			if (this.Icons == null || this.Icons.IconDefinitions == null || this.Icons.IconDefinitions.Length <= 0)
			{
				return;
			}
			for (int i = 0; i < this.Icons.IconDefinitions.Length; i++)
			{
				if (!string.IsNullOrEmpty(this.Icons.IconDefinitions[i].Path))
				{
					// Writing through the array index changes the stored struct in place; copying
					// the element to a local first would leave the array unchanged.
					this.Icons.IconDefinitions[i].Path = this.Icons.IconDefinitions[i].Path.ToUpper();
				}
			}
		}
		public object Clone()
		{
			// This is a shallow copy: the clone shares the same Icons collection as the original.
			return base.MemberwiseClone();
		}
	}
}
