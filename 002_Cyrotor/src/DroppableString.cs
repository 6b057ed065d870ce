/*
 * Describes a droppable that carries only a text Value, shown in the GUI and localized when it is
 * a localization key. Description supplies the tooltip text, also localized. Value is the only
 * member written by both the attribute serializer and the binary serializer, and the only member
 * compared by Equals.
 */
#region Usings

using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Localization;


#endregion

public class DroppableString : Droppable
{
    #region Constructor
    public DroppableString()
        : base()
    {
    }


    #endregion
    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Value is stored as an attribute. Description has no entry here or in the binary format,
        // so it is set only through XmlAttribute deserialization or in code.
        Value = serializer.SerializeAttribute("Value", Value);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    #endregion

    #region Properties
    [XmlAttribute]
    public string Value { get; set; }
    [XmlAttribute]
    [DefaultValue("")]
    public string Description { get; set; }
    #endregion

    #region Overrides

    public override void Deserialize(System.IO.BinaryReader reader)
    {
        this.Value = reader.ReadString();
    }
    
    public override bool Equals(IDroppable other)
    {
        DroppableString otherDroppableValue = other as DroppableString;
        if (otherDroppableValue == null)
        {
            return false;
        }

        // Plain string equality on Value: two drops with the same Value but different Descriptions
        // are equal.
        return this.Value == otherDroppableValue.Value;
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Value);
    }

    public override string ToString()
    {
        return string.Format("Droppable string (value: '{0}')", this.Value);
    }

    public override string ToGuiString()
    {
        // Localizes only values recognised as localization keys; any other text is shown exactly
        // as stored.
        if (Gui.IsLocalizationKey(this.Value))
        {
            return Gui.Localize(this.Value);
        } else
        {
            return this.Value;
        }
    }

    public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        // Fixed tooltip class with no target or context; the tooltip shows only the localized
        // Description.
        tooltip.Class = "SimpleNoAnchors";
        tooltip.Content = Gui.Localize(this.Description);
        tooltip.Context = null;
        tooltip.Target = null;
    }

    #endregion
}
