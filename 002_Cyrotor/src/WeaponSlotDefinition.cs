using System.Xml.Serialization;

/// <summary>
/// A slot that holds a weapon: its LineOfSight elements are the directions the weapon fires along.
/// </summary>
public class WeaponSlotDefinition : SlotDefinition
{
	[XmlElement("LineOfSight")]
	public SlotDefinition.LineOfSight[] XmlSerializableLinesOfSight { get; set; }

	public override void PostDeserialization(int index)
	{
		base.PostDeserialization(index);
		this.LinesOfSight.Clear();
		if (this.XmlSerializableLinesOfSight != null)
		{
			this.LinesOfSight.AddRange(this.XmlSerializableLinesOfSight);
		}
	}
}
