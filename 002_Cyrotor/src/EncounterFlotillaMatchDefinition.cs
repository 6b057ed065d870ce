/*
 * Data-table entry describing a match between an attacking and a defending optimal range: the
 * range names, one trajectory definition per side and the targeting ranges per phase. A static
 * lookup finds the entry for a pair of ranges, possibly with the sides swapped, using database
 * values cached on first use. PostDeserialization checks that each side's range and trajectory are
 * given together and forwards the call to the trajectory definitions.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class EncounterFlotillaMatchDefinition : DatatableElement
{
    /// <summary>
    /// Filled on the first successful lookup and kept for every later call, so entries added to the
    /// database afterwards are not seen.
    /// </summary>
    private static EncounterFlotillaMatchDefinition[] databaseValues;

    [XmlIgnore]
    public virtual Cyrotor.StaticString AttackerOptimalRangeName { get; protected set; }

    [XmlAttribute("AttackerOptimalRangeName")]
    public string XmlSerializableAttackerOptimalRangeName { get { return this.AttackerOptimalRangeName; } set { this.AttackerOptimalRangeName = value; } }

    [XmlIgnore]
    public virtual Cyrotor.StaticString DefenderOptimalRangeName { get; protected set; }

    [XmlAttribute("DefenderOptimalRangeName")]
    public string XmlSerializableDefenderOptimalRangeName { get { return this.DefenderOptimalRangeName; } set { this.DefenderOptimalRangeName = value; } }

    [XmlElement(Type=typeof(EncounterFlotillaTrajectoryDefinition), ElementName="AttackerTrajectory")]
    public EncounterFlotillaTrajectoryDefinition AttackerTrajectoryDefinition { get; set; }

    [XmlElement(Type=typeof(EncounterFlotillaTrajectoryDefinition), ElementName="DefenderTrajectory")]
    public EncounterFlotillaTrajectoryDefinition DefenderTrajectoryDefinition { get; set; }

    [XmlArray("TargetingRanges"), XmlArrayItem(Type=typeof(EncounterFlotillaMatchTargetingRangeDefinition), ElementName="TargetingRange")]
    public EncounterFlotillaMatchTargetingRangeDefinition[] TargetingRanges { get; set; }

    public static EncounterFlotillaMatchDefinition GetMatchFromFlotillaOptimalRanges(Cyrotor.StaticString attackerRange, Cyrotor.StaticString defenderRange, out bool reverseTrajectories)
    {
        reverseTrajectories = false;
        if (databaseValues == null)
        {
            // A missing database returns null without caching anything, so the next call tries
            // again.
            IDatabase<EncounterFlotillaMatchDefinition> database = Databases.GetDatabase<EncounterFlotillaMatchDefinition>(false);
            if (database == null)
            {
                return null;
            }
            databaseValues = database.GetValues();
        }
        if (databaseValues == null)
        {
            return null;
        }
        EncounterFlotillaMatchDefinition definition = null;
        // An exact match stops the search with reverseTrajectories false. A swapped match is
        // recorded but the scan goes on, so a later exact match replaces it and later swapped
        // matches overwrite earlier ones. For example, ranges Long and Short with entries
        // (Short,Long) then (Long,Short) yield the second entry with false. When both ranges are
        // equal, the first check wins.
        for (int i = 0; i < databaseValues.Length; i++)
        {
            if ((databaseValues[i].AttackerOptimalRangeName == attackerRange) && (databaseValues[i].DefenderOptimalRangeName == defenderRange))
            {
                definition = databaseValues[i];
                reverseTrajectories = false;
                break;
            }
            if ((databaseValues[i].AttackerOptimalRangeName == defenderRange) && (databaseValues[i].DefenderOptimalRangeName == attackerRange))
            {
                definition = databaseValues[i];
                reverseTrajectories = true;
            }
        }
        return definition;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // True when the range name and trajectory are both set or both null. A mismatch is logged
        // but does not stop loading.
        bool condition = ((this.AttackerOptimalRangeName != null) && (this.AttackerTrajectoryDefinition != null)) || ((this.AttackerOptimalRangeName == null) && (this.AttackerTrajectoryDefinition == null));
        if (!condition)
        {
            Data.LogError("Attacker's data are not properly defined. Range and trajectory must both be defined or must both be null.", new object[0]);
        }
        bool defenderCondition = ((this.DefenderOptimalRangeName != null) && (this.DefenderTrajectoryDefinition != null)) || ((this.DefenderOptimalRangeName == null) && (this.DefenderTrajectoryDefinition == null));
        if (!defenderCondition)
        {
            Data.LogError("Defender's data are not properly defined. Range and trajectory must both be defined or must both be null.", new object[0]);
        }
        // The trajectory definitions that exist are post-processed here explicitly, after the base
        // call and the checks.
        if (this.AttackerTrajectoryDefinition != null)
        {
            this.AttackerTrajectoryDefinition.PostDeserialization();
        }
        if (this.DefenderTrajectoryDefinition != null)
        {
            this.DefenderTrajectoryDefinition.PostDeserialization();
        }
    }
}
