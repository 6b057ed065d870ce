/*
 * Lists the minor actions a window offers, read from MinorAction elements whose ActionName
 * attribute is kept as a StaticString.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class MinorFactionDiplomacyModalWindowGuiElement : WindowGuiElement
{
	public MinorFactionDiplomacyModalWindowGuiElement() : base()
	{
	}

	[XmlElement(ElementName = "MinorAction")]
	public MinorFactionDiplomacyModalWindowGuiElement.MinorActionItem[] MinorActions
	{
		get;
		set;
	}

	public class MinorActionItem
	{
		/// <summary>
		/// Converts between the attribute's string and ActionDefinitionName; because that
		/// property's setter is private, this wrapper is the only public way to set it.
		/// </summary>
		[XmlAttribute("ActionName")]
		public string XmlSerializableActionDefinitionName
		{
			get
			{
				return this.ActionDefinitionName;
			}
			set
			{
				this.ActionDefinitionName = value;
			}
		}

		[XmlIgnore]
		public StaticString ActionDefinitionName
		{
			get;
			private set;
		}
	}
}
