/*
 * Binds one module, by named reference, to a section slot of a ship design. The slot is written in
 * XML as a single 'SectionName.SlotName' attribute and split into two names on read.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class SlotBindingDefinition
{
    public SlotBindingDefinition()
    {
    }

    [XmlIgnore]
    public virtual StaticString SectionName { get; protected set; }

    [XmlIgnore]
    public virtual StaticString SlotName { get; protected set; }

    [XmlAttribute("SlotName")]
    public string XmlSerializableSlotName
    {
        get
        {
            return string.Format("{0}.{1}", this.SectionName, this.SlotName);
        }
        set
        {
            // Empty parts are dropped and only the first two tokens are used. With fewer than two,
            // the error is logged and the names are left unchanged, so 'Front' alone keeps both at
            // their previous values.
            string[] strTokens = value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (strTokens.Length < 2)
            {
                Diagnostics.LogError(Diagnostics.Flags.Data, "The slot name format must be 'SectionName.SlotName' ({0})", value);
                return;
            }

            this.SectionName = strTokens[0];
            this.SlotName = strTokens[1];
        } // set
    } // XmlSerializableSlotName

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ModuleReference")]
    public XmlNamedReference ModuleReference { get; set; }
}
