using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Cyrotor.Unity.Cinematic
{
    /// <summary>
    /// Picks the camera target of a shot key: the target of its selection method, then optionally
    /// that target's filtered parent, then optionally one of its filtered sub-entities. A target
    /// that is not valid at the asked time is refused unless IgnoreTargetStatus is set.
    /// </summary>
    public class CameraTargetFilterDefinition : ICloneable
    {
        /// <summary>
        /// Only the first array entry is used. An array lets XmlSerializer choose the concrete
        /// selection method from the element name.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetSelectionMethodDefinition_Name), ElementName = "SelectionMethod_Name")]
        [XmlElement(Type = typeof(CameraTargetSelectionMethodDefinition_EncounterEntity), ElementName = "SelectionMethod_EncounterEntity")]
        public CameraTargetSelectionMethodDefinition[] XmlSerializableSelectionMethod { get; set; }

        [XmlIgnore]
        public CameraTargetSelectionMethodDefinition SelectionMethod
        {
            get
            {
                if (this.XmlSerializableSelectionMethod != null && this.XmlSerializableSelectionMethod.Length > 0)
                {
                    return this.XmlSerializableSelectionMethod[0];
                }

                return null;
            }
        }

        /// <summary>
        /// When set, the camera keeps following the target; otherwise its position is sampled once.
        /// </summary>
        [XmlAttribute("AttachedToTarget")]
        public bool AttachedToTarget { get; set; }

        [XmlAttribute("IgnoreTargetStatus")]
        public bool IgnoreTargetStatus { get; set; }

        /// <summary>
        /// When set, the target's sampled position includes its alterations (motion, shake...).
        /// </summary>
        [XmlAttribute("LookAtTargetPositionAlteration")]
        public bool LookAtTargetPositionAlteration { get; set; }

        [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "ParentEntityFilter")]
        [System.ComponentModel.DefaultValue(null)]
        public EncounterEntityFilterDefinition ParentEntityFilter { get; set; }

        [XmlElement(Type = typeof(SubEntityFilterDefinition), ElementName = "SubEntityFilter")]
        [System.ComponentModel.DefaultValue(null)]
        public SubEntityFilterDefinition SubEntityFilter { get; set; }


        /// <summary>
        /// The selection method, the parent filter and the sub-entity filter are cloned, so the
        /// copy can be edited alone.
        /// </summary>
        public virtual object Clone()
        {
            CameraTargetFilterDefinition clone = (CameraTargetFilterDefinition)this.MemberwiseClone();
            if (this.XmlSerializableSelectionMethod != null)
            {
                clone.XmlSerializableSelectionMethod = new CameraTargetSelectionMethodDefinition[this.XmlSerializableSelectionMethod.Length];
                for (int index = 0; index < this.XmlSerializableSelectionMethod.Length; ++index)
                {
                    clone.XmlSerializableSelectionMethod[index] = this.XmlSerializableSelectionMethod[index].Clone() as CameraTargetSelectionMethodDefinition;
                }
            }
            if (this.ParentEntityFilter != null)
            {
                clone.ParentEntityFilter = this.ParentEntityFilter.Clone() as EncounterEntityFilterDefinition;
            }
            if (this.SubEntityFilter != null)
            {
                clone.SubEntityFilter = this.SubEntityFilter.Clone() as SubEntityFilterDefinition;
            }

            return clone;
        }

        /// <summary>
        /// Null when there is no selection method, when it finds nothing, when the target is not
        /// valid at that time (unless its status is ignored), or when a filter matches nothing.
        /// </summary>
        public ICameraTarget GetCameraTarget(double time, List<ICameraTarget> availableTargets, params object[] parameters)
        {
            CameraTargetSelectionMethodDefinition selectionMethod = this.SelectionMethod;
            if (selectionMethod == null)
            {
                return null;
            }

            ICameraTarget target = selectionMethod.GetCameraTarget(availableTargets, parameters);
            if (!this.IsTargetValid(target, time))
            {
                return null;
            }

            IEncounterEntity referenceEntity = target as IEncounterEntity;
            if (this.ParentEntityFilter != null)
            {
                if (referenceEntity == null)
                {
                    return null;
                }

                target = referenceEntity.GetFilteredParent(this.ParentEntityFilter, referenceEntity) as ICameraTarget;
                if (!this.IsTargetValid(target, time))
                {
                    return null;
                }
            }

            if (this.SubEntityFilter != null)
            {
                IEncounterEntity parent = target as IEncounterEntity;
                if (parent == null)
                {
                    return null;
                }

                target = null;
                foreach (IEncounterEntity subEntity in this.SubEntityFilter.GetFilteredSubEntitiesAtTime(time, parent, referenceEntity))
                {
                    ICameraTarget subTarget = subEntity as ICameraTarget;
                    if (this.IsTargetValid(subTarget, time))
                    {
                        target = subTarget;
                        break;
                    }
                }
            }

            return target;
        }

        private bool IsTargetValid(ICameraTarget target, double time)
        {
            return target != null && (this.IgnoreTargetStatus || target.IsValidAtTime(time));
        }


        /// <summary>
        /// Narrows a target's sub-entities to those its entity filter accepts.
        /// </summary>
        public class SubEntityFilterDefinition : ICloneable
        {
            [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EntityFilter")]
            public EncounterEntityFilterDefinition SubEntityFilter { get; set; }

            public object Clone()
            {
                SubEntityFilterDefinition clone = (SubEntityFilterDefinition)this.MemberwiseClone();
                if (this.SubEntityFilter != null)
                {
                    clone.SubEntityFilter = this.SubEntityFilter.Clone() as EncounterEntityFilterDefinition;
                }

                return clone;
            }

            public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEncounterEntity parent, IEncounterEntity referenceEntity)
            {
                IEnumerable<IEncounterEntity> subEntities = parent.GetFilteredSubEntitiesAtTime(time, parent.SubEntities, this.SubEntityFilter, referenceEntity);
                return subEntities ?? new IEncounterEntity[0];
            }
        }
    }
}
