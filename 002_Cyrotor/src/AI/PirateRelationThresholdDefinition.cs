/*
 * A datatable entry that links a minimum number of relation points to a relation state name, with
 * a BestRelationOnly flag. PostDeserialization logs an error when the state name is missing.
 * CompareTo sorts thresholds from the highest minimum to the lowest, so 0, 100 and 50 sort as 100,
 * 50, 0. For equal minimums, entries flagged BestRelationOnly come first.
 */
namespace AI
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Cyrotor;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Xml;

    public class PirateRelationThresholdDefinition : DatatableElement, System.IComparable, System.IComparable<PirateRelationThresholdDefinition>
    {
        public PirateRelationThresholdDefinition()
        {
        }

        [XmlAttribute]
        public int MinimumRelationPoints { get; set; }

        [XmlIgnore]
        public StaticString RelationStateName { get; private set; }

        [XmlAttribute("RelationState")]
        public string XmlSerializableRelationStateName
        {
            get
            {
                return this.RelationStateName;
            }

            set
            {
                this.RelationStateName = value;
            }
        }

        [XmlAttribute, DefaultValue(false)]
        public bool BestRelationOnly { get; set; }

        public override void PostDeserialization()
        {
            base.PostDeserialization();

            // An empty state name is only logged, and the entry stays loaded.
            if (StaticString.IsNullOrEmpty(this.RelationStateName))
            {
                Data.LogError("{0} {1} has an invalid RelationStateName", new object[] { GetType(), this.Name });
            }
        }

        /// <summary>
        /// Any argument that is not a PirateRelationThresholdDefinition makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object other)
        {
            return this.CompareTo((PirateRelationThresholdDefinition)other);
        }

        public int CompareTo(PirateRelationThresholdDefinition other)
        {
            // Tie-break: for two thresholds of 50, the one with BestRelationOnly set returns -1
            // and sorts first.
            if (this.MinimumRelationPoints == other.MinimumRelationPoints)
            {
                if (this.BestRelationOnly && !other.BestRelationOnly)
                {
                    return -1;
                }

                if (!this.BestRelationOnly && other.BestRelationOnly)
                {
                    return 1;
                }

                return 0;
            }

            // The negation reverses the order. For 100 against 50, CompareTo returns 1, which
            // becomes -1, so 100 sorts before 50.
            return -this.MinimumRelationPoints.CompareTo(other.MinimumRelationPoints);
        }
    }
}
