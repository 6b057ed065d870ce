/*
 * Extends a target filter with an optional secondary target, described by a selection method, a
 * parent entity filter and a sub-entity filter. The selection method is stored as an array so
 * XmlSerializer can choose the concrete type from the element name, and a read-only property
 * exposes its first element. Clone copies each of these members so the copy owns its own
 * instances.
 */
using System.Xml.Serialization;


namespace Cyrotor.Unity.Cinematic
{
    public class CameraTargetFilterDefinition_CustomAlignment : CameraTargetFilterDefinition
    {
        public CameraTargetFilterDefinition_CustomAlignment()
        {
        }


        /// <summary>
        /// Returns the first element, or null for a missing or empty array; any further elements
        /// are ignored.
        /// </summary>
        public CameraTargetSelectionMethodDefinition SecondaryTargetSelectionMethod
        {
            get
            {
                if (this.XmlSerializableSecondaryTargetSelectionMethod != null && this.XmlSerializableSecondaryTargetSelectionMethod.Length > 0)
                {
                    return this.XmlSerializableSecondaryTargetSelectionMethod[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Each element name maps to one concrete selection type, so XML holds one flat element
        /// whose name records the chosen kind.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetSelectionMethodDefinition_Name), ElementName = "SecondaryTargetSelectionMethod_Name")]
        [XmlElement(Type = typeof(CameraTargetSelectionMethodDefinition_EncounterEntity), ElementName = "SecondaryTargetSelectionMethod_EncounterEntity")]
        public CameraTargetSelectionMethodDefinition[] XmlSerializableSecondaryTargetSelectionMethod { get; set; }

        [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "SecondaryTargetParentEntityFilter")]
        [System.ComponentModel.DefaultValue(null)]
        public EncounterEntityFilterDefinition SecondaryTargetParentEntityFilter { get; set; }

        [XmlElement(Type = typeof(SubEntityFilterDefinition), ElementName = "SecondaryTargetSubEntityFilter")]
        [System.ComponentModel.DefaultValue(null)]
        public SubEntityFilterDefinition SecondaryTargetSubEntityFilter { get; set; }


        /// <summary>
        /// If the base clone is not of this type, the result is null and nothing else is copied.
        /// Array entries must be non-null, since each one is cloned.
        /// </summary>
        public override object Clone()
        {
            CameraTargetFilterDefinition_CustomAlignment clone = base.Clone() as CameraTargetFilterDefinition_CustomAlignment;
            if (clone != null)
            {
                if (this.XmlSerializableSecondaryTargetSelectionMethod != null)
                {
                    clone.XmlSerializableSecondaryTargetSelectionMethod = new CameraTargetSelectionMethodDefinition[this.XmlSerializableSecondaryTargetSelectionMethod.Length];
                    for (int index = 0; index < this.XmlSerializableSecondaryTargetSelectionMethod.Length; ++index)
                    {
                        clone.XmlSerializableSecondaryTargetSelectionMethod[index] = this.XmlSerializableSecondaryTargetSelectionMethod[index].Clone() as CameraTargetSelectionMethodDefinition;
                    }
                }
                if (this.SecondaryTargetParentEntityFilter != null)
                {
                    clone.SecondaryTargetParentEntityFilter = this.SecondaryTargetParentEntityFilter.Clone() as EncounterEntityFilterDefinition;
                }
                if (this.SecondaryTargetSubEntityFilter != null)
                {
                    clone.SecondaryTargetSubEntityFilter = this.SecondaryTargetSubEntityFilter.Clone() as SubEntityFilterDefinition;
                }
            }

            return clone;
        }
    }
}
