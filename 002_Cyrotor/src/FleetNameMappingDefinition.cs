/*
 * Holds a data table entry loaded from XML: a list of titles, each with its own list of
 * adjectives, and every element carries a LocalizationKey attribute. FleetNameGenerator indexes
 * straight into these arrays, so each title needs at least one adjective.
 */
#region Using Directives

using System.Xml.Serialization;
using Cyrotor;

#endregion

public class FleetNameMappingDefinition : DatatableElement
{
    #region Constructors

    public FleetNameMappingDefinition()
    {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Each repeated FleetNameTitle child element becomes one entry, in document order.
    /// </summary>
    [XmlElement(Type = typeof(FleetNameMappingDefinition.FleetNameTitle), ElementName = "FleetNameTitle")]
    public FleetNameTitle[] FleetNameTitles { get; set; }

    #endregion

    #region Reference

    public abstract class LocalizedElement
    {
        #region Constructors

        protected LocalizedElement()
        {
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public StaticString LocalizationKey { get; private set; }

        /// <summary>
        /// XML-facing form of LocalizationKey. Reading converts the StaticString to a string, and
        /// writing turns the attribute text back into the key.
        /// </summary>
        [XmlAttribute("LocalizationKey")]
        public string XmlSerializableLocalizationKey
        {
            get
            {
                return (string)LocalizationKey;
            }
            set
            {
                LocalizationKey = value;
            }
        }

        #endregion
    }

    public class FleetNameTitle : LocalizedElement
    {
        #region Constructors

        public FleetNameTitle()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each repeated FleetNameAdjective child element of a title becomes one entry in this
        /// array.
        /// </summary>
        [XmlElement(Type = typeof(FleetNameMappingDefinition.FleetNameAdjective), ElementName = "FleetNameAdjective")]
        public FleetNameAdjective[] FleetNameAdjectives { get; set; }

        #endregion
    }

    public class FleetNameAdjective : LocalizedElement
    {
        #region Constructors

        public FleetNameAdjective()
        {
        }

        #endregion
    }

    #endregion
}
