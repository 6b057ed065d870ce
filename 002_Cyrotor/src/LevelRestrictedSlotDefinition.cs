/*
 * Slot definition that adds an integer Level, read from the XML attribute "Level".
 */
using System.Xml.Serialization;

public class LevelRestrictedSlotDefinition : SlotDefinition
{   
    public LevelRestrictedSlotDefinition()
    {
        // Nothing to do
    }

    #region Properties

    [XmlAttribute("Level")]
    public int Level { get; set; }

    #endregion
}
