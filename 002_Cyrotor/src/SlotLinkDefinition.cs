using System.Xml.Serialization;

/// <summary>
/// A link between slots of a layout, read from the layout's Link elements: the slots it joins
/// and the effects a module gets when the modules of the linked slots match them.
/// </summary>
public class SlotLinkDefinition
{
	[XmlElement("Slot")]
	public SlotDefinition.SlotIdentificationData[] SlotsIdentificationData { get; set; }

	/// <summary>
	/// Tried in order; the first that applies ends the link's turn.
	/// </summary>
	[XmlElement("LinkEffect")]
	public LinkedModuleEffectDefinition[] Effects { get; set; }

	/// <summary>
	/// Finds the index of each linked slot's section in the layout's pattern.
	/// </summary>
	public void PostDeserialization(ShipDesignLayoutDefinition layoutDefinition)
	{
		if (this.SlotsIdentificationData == null)
		{
			this.SlotsIdentificationData = new SlotDefinition.SlotIdentificationData[0];
			return;
		}
		for (int i = 0; i < this.SlotsIdentificationData.Length; i++)
		{
			SectionDefinition section = layoutDefinition.SectionPattern.GetSectionByName(this.SlotsIdentificationData[i].SectionName);
			this.SlotsIdentificationData[i].SectionIndex = (section != null) ? section.Index : -1;
		}
	}
}
