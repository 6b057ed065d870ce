/*
 * Abstract base for conditions on the relation between two empires. Subclasses supply Check and a
 * display string. The base carries the Inverted and Hidden flags and a list of flags that is
 * stored in XML as a single attribute, joined on write and split on read.
 */
using System;
using System.Text;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using System.ComponentModel;



public abstract class EmpireDiplomaticRelationPrerequisite
{
    /// <summary>
    /// Sets Inverted to false explicitly, since that property has no DefaultValue attribute.
    /// </summary>
    public EmpireDiplomaticRelationPrerequisite()
    {
        Inverted = false;
    }


    [XmlIgnore]
    public string[] Flags { get; set; }


    [XmlIgnore]
    public abstract string StringValue { get; }


    /// <summary>
    /// Set from the XML attribute, or the constructor default.
    /// </summary>
    [XmlAttribute]
    public bool Inverted { get; set; }


    /// <summary>
    /// With DefaultValue false, the serializer writes Hidden only when it is true.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool Hidden { get; set; }


    /// <summary>
    /// On write, a null or empty list gives an empty string, one flag is written as is, and several
    /// flags are joined with the first separator, for example "A" + separator + "B". On read, the
    /// value is split on every separator character. A null or empty string yields an empty array,
    /// not null.
    /// </summary>
    [XmlAttribute("Flags")]
    public string XmlSerializableFlags
    {
        get
        {
            if (this.Flags == null || this.Flags.Length == 0)
            {
                return string.Empty;
            }
            else if (this.Flags.Length == 1)
            {
                return this.Flags[0];
            }

            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < this.Flags.Length; index++)
            {
                stringBuilder.Append(this.Flags[index]);
                if (index < this.Flags.Length - 1)
                {
                    stringBuilder.Append(Cyrotor.String.Separators[0]);
                }
            }
            return stringBuilder.ToString();
        }
        set
        {
            this.Flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.String.Separators);
        }
    }


    public abstract bool Check(Empire empire, Empire otherEmpire);
}
