/*
 * Configures one flotilla's trajectory for encounters. Per-opponent TrajectorySelection entries
 * map an opponent play name to a trajectory name, and the top-level TrajectoryName is the
 * fallback. Names are held as StaticString, with string properties for the XML attributes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class EncounterFlotillaConfigurationDefinition
{
    [XmlIgnore]
    public Cyrotor.StaticString FlotillaName { get; private set; }

    [XmlAttribute("FlotillaName")]
    public string XmlSerializableFlotillaName { get { return this.FlotillaName; } set { this.FlotillaName = value; } }

    [XmlArray("TrajectorySelections"), XmlArrayItem(Type=typeof(TrajectorySelection), ElementName="TrajectorySelection")]
    public TrajectorySelection[] TrajectorySelections { get; private set; }

    [XmlIgnore]
    public Cyrotor.StaticString TrajectoryName { get; private set; }

    [XmlAttribute("TrajectoryName"), DefaultValue(null)]
    public string XmlSerializableTrajectoryName { get { return this.TrajectoryName; } set { this.TrajectoryName = value; } }

    /// <summary>
    /// Returns the trajectory of the first selection whose OpponentPlayName equals the argument.
    /// For example, with selections (A→T1), (B→T2), opponent B gives T2. Opponent C gives
    /// TrajectoryName, which may be null since its attribute defaults to null.
    /// </summary>
    public Cyrotor.StaticString GetTrajectoryName(Cyrotor.StaticString opponentPlayName)
    {
        if (this.TrajectorySelections != null)
        {
            for (int i = 0; i < this.TrajectorySelections.Length; i++)
            {
                if (this.TrajectorySelections[i].OpponentPlayName == opponentPlayName)
                {
                    return this.TrajectorySelections[i].TrajectoryName;
                }
            }
        }
        return this.TrajectoryName;
    }

    /// <summary>
    /// One opponent-to-trajectory pair, read from attributes.
    /// </summary>
    public class TrajectorySelection
    {
        [XmlIgnore]
        public Cyrotor.StaticString OpponentPlayName { get; private set; }

        [XmlAttribute("OpponentPlayName")]
        public string XmlSerializableOpponentPlayName { get { return this.OpponentPlayName; } set { this.OpponentPlayName = value; } }

        [XmlIgnore]
        public Cyrotor.StaticString TrajectoryName { get; private set; }

        [XmlAttribute("TrajectoryName")]
        public string XmlSerializableTrajectoryName { get { return this.TrajectoryName; } set { this.TrajectoryName = value; } }
    }
}
