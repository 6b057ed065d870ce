using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

/// <summary>
/// A marketplace section, named by the economy screen's sections: its place among the tabs, the
/// resource type its salable resources are filtered on (empty for every type), whether the buy and
/// sell panels list it, and the table (a Table child element) its items are shown in.
/// </summary>
public class TradableSectionGuiElement : ExtendedGuiElement
{
	[XmlAttribute]
	public int Order { get; set; }

	[XmlAttribute]
	public string ResourceType { get; set; }

	[XmlAttribute]
	public bool CanBuyInMarketplaceScreen { get; set; }

	[XmlAttribute]
	public bool CanSellInMarketplaceScreen { get; set; }

	[XmlElement(ElementName = "Table")]
	public TableGuiElement TableGuiElement { get; set; }
}
