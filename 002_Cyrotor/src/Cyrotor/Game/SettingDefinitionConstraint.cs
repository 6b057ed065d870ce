/*
 * XML shape of a constraint on a setting: a SettingName attribute, a Type attribute, and a list of
 * Key elements that each carry a Name attribute.
 */
namespace Cyrotor.Game
{
    using Cyrotor;
    using System;
    using System.Xml.Serialization;

    public class SettingDefinitionConstraint
    {
        [XmlElement("Key")]
        public Key[] Keys { get; set; }

        [XmlIgnore]
        public virtual StaticString SettingName { get; protected set; }

        /// <summary>
        /// String bridge for the serializer, which skips the StaticString SettingName. It converts
        /// to and from that property.
        /// </summary>
        [XmlAttribute("SettingName")]
        public string XmlSerializableName
        {
            get
            {
                return this.SettingName;
            }
            set
            {
                this.SettingName = value;
            }
        }

        [XmlAttribute]
        public SettingDefinitionConstraintType Type { get; set; }

        public class Key
        {
            [XmlIgnore]
            public virtual StaticString Name { get; protected set; }

            /// <summary>
            /// Same bridge for the key's StaticString Name.
            /// </summary>
            [XmlAttribute("Name")]
            public string XmlSerializableName
            {
                get
                {
                    return this.Name;
                }
                set
                {
                    this.Name = value;
                }
            }
        }
    }
}
