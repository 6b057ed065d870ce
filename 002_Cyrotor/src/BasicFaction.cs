/*
 * Serializes a faction whose affinity mapping can be supplied through XML or element
 * serialization, and returns that supplied reference as the faction's affinity mapping.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

[SerializationVersion(4)]
public class BasicFaction : Faction
{

    protected uint basicFactionVersion;

    #region Public Properties

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "AffinityMapping")]
    public XmlNamedReference AffinityMappingOverride
    {
        get;
        set;
    }

    /// <summary>
    /// Ignored by XML serialization, so the value is written only once, under the element name
    /// "AffinityMapping" through AffinityMappingOverride.
    /// </summary>
    [XmlIgnore]
    public override XmlNamedReference AffinityMapping
    {
        get
        {
            return this.AffinityMappingOverride;
        }
    }

    #endregion

    #region Public Methods

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The version is stored in a field after the base elements are handled. Versions below 4
        // skip the element, so AffinityMappingOverride keeps whatever value it already held.
        this.basicFactionVersion = versionProvider.GetVersionNumber();
        if (this.basicFactionVersion >= 4)
        {
            this.AffinityMappingOverride = serializer.SerializeElement<XmlNamedReference>("AffinityMapping", this.AffinityMappingOverride);
        }
    }

    #endregion
}
