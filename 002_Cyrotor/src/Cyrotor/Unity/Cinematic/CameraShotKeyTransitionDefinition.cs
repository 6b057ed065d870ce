/*
 * Describes how a camera blends into a shot key as a list of layer transitions. Each layer
 * transition is tagged with the layers it drives and maps the elapsed duration ratio to a blend
 * factor. The curve variant evaluates an AnimationCurve and clamps the result to 0..1, with a
 * linear ramp by default. The container builds either one transition for all layers or one per
 * layer, and answers lookups with the first entry whose tags include every requested tag. Clone
 * copies the list and each entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


namespace Cyrotor.Unity.Cinematic
{
    public abstract class CameraShotKeyLayerTransitionDefinition : ICloneable
    {
        /// <summary>
        /// Implementations map the elapsed ratio of the transition to a blend factor.
        /// </summary>
        public abstract float GetTransitionBlendFactor(float durationRatio);


        public CameraShotKeyLayerTransitionDefinition()
            : this(CameraShotKeyTransitionLayerTags.All)
        {
        }


        /// <summary>
        /// StartTimeRatio starts at 0 and LayerOptions at its enum default.
        /// </summary>
        public CameraShotKeyLayerTransitionDefinition(CameraShotKeyTransitionLayerTags layerTags)
        {
            this.StartTimeRatio = 0.0f;
            this.LayerTags = layerTags;
        }


        [XmlAttribute("StartTimeRatio")]
        public float StartTimeRatio { get; set; }

        [XmlAttribute("LayerTags")]
        public CameraShotKeyTransitionLayerTags LayerTags { get; set; }

        [XmlAttribute("LayerOptions")]
        public CameraShotKeyTransitionLayerOptions LayerOptions { get; set; }


        /// <summary>
        /// A memberwise copy is enough here because this class holds only value members; subclasses
        /// with reference members override it to copy those as well.
        /// </summary>
        public virtual object Clone()
        {
            CameraShotKeyLayerTransitionDefinition clone = (CameraShotKeyLayerTransitionDefinition)this.MemberwiseClone();
            return clone;
        }
    }


    public class CameraShotKeyLayerTransitionDefinition_Curve : CameraShotKeyLayerTransitionDefinition
    {
        public CameraShotKeyLayerTransitionDefinition_Curve()
            : this(CameraShotKeyTransitionLayerTags.All)
        {
        }


        public CameraShotKeyLayerTransitionDefinition_Curve(CameraShotKeyTransitionLayerTags layerTags)
            : base(layerTags)
        {
            // The default 0→0 to 1→1 ramp makes the blend factor equal the ratio, e.g. 0.25 gives
            // 0.25.
            this.Curve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        }


        [XmlElement(Type = typeof(AnimationCurve), ElementName = "Curve")]
        public AnimationCurve Curve { get; set; }


        public override object Clone()
        {
            CameraShotKeyLayerTransitionDefinition_Curve clone = (CameraShotKeyLayerTransitionDefinition_Curve)base.Clone();
            if (this.Curve != null)
            {
                // Builds a separate curve from the keys, so editing one curve's keys leaves the
                // other unchanged.
                clone.Curve = new AnimationCurve(this.Curve.keys);
            }

            return clone;
        }


        public override float GetTransitionBlendFactor(float durationRatio)
        {
            // Curve must be non-null. Clamping keeps overshooting curves in range, e.g. an
            // evaluated 1.2 becomes 1 and -0.1 becomes 0.
            return Mathf.Clamp01(this.Curve.Evaluate(durationRatio));
        }
    }


    public class CameraShotKeyTransitionDefinition : ICloneable
    {
        public CameraShotKeyTransitionDefinition()
        {
        }


        /// <summary>
        /// Entries are written as repeated LayerTransition elements with no wrapper and are read
        /// back as curve transitions. The list stays null until the first add.
        /// </summary>
        [XmlElement(Type = typeof(CameraShotKeyLayerTransitionDefinition_Curve), ElementName = "LayerTransition")]
        public List<CameraShotKeyLayerTransitionDefinition> LayerTransitions { get; set; }


        public void AddLayerTransition(CameraShotKeyLayerTransitionDefinition layerTransition)
        {
            if (this.LayerTransitions == null)
            {
                this.LayerTransitions = new List<CameraShotKeyLayerTransitionDefinition>();
            }
            
            this.LayerTransitions.Add(layerTransition);
        }


        /// <summary>
        /// Does nothing when the list was never created.
        /// </summary>
        public void RemoveLayerTransition(CameraShotKeyLayerTransitionDefinition layerTransition)
        {
            if (this.LayerTransitions == null)
            {
                return;
            }

            this.LayerTransitions.Remove(layerTransition);
        }


        public object Clone()
        {
            CameraShotKeyTransitionDefinition clone = (CameraShotKeyTransitionDefinition)this.MemberwiseClone();
            if (this.LayerTransitions != null)
            {
                clone.LayerTransitions = new List<CameraShotKeyLayerTransitionDefinition>(this.LayerTransitions.Count);
                for (int index = 0; index < this.LayerTransitions.Count; ++index)
                {
                    clone.LayerTransitions.Add((CameraShotKeyLayerTransitionDefinition)this.LayerTransitions[index].Clone());
                }
            }

            return clone;
        }


        /// <summary>
        /// A single curve tagged All serves every layer lookup whose tags fall within All.
        /// </summary>
        public void InitWithUniqueLayerTransition()
        {
            this.AddLayerTransition(new CameraShotKeyLayerTransitionDefinition_Curve());
        }


        /// <summary>
        /// One curve per layer, so position, rotation and field of view can blend at different
        /// rates.
        /// </summary>
        public void InitWithSeparateLayerTransitions()
        {
            this.AddLayerTransition(new CameraShotKeyLayerTransitionDefinition_Curve(CameraShotKeyTransitionLayerTags.Position));
            this.AddLayerTransition(new CameraShotKeyLayerTransitionDefinition_Curve(CameraShotKeyTransitionLayerTags.Rotation));
            this.AddLayerTransition(new CameraShotKeyLayerTransitionDefinition_Curve(CameraShotKeyTransitionLayerTags.FieldOfView));
        }


        /// <summary>
        /// An entry matches only if its tags contain every requested bit, and the first match in
        /// list order wins. Returns 0 when there is no list or no match.
        /// </summary>
        public float GetTransitionBlendFactor(CameraShotKeyTransitionLayerTags layerTags, float durationRatio)
        {
            if (this.LayerTransitions == null)
            {
                return 0.0f;
            }

            for (int index = 0; index < this.LayerTransitions.Count; ++index)
            {
                if ((this.LayerTransitions[index].LayerTags & layerTags) == layerTags)
                {
                    return this.LayerTransitions[index].GetTransitionBlendFactor(durationRatio);
                }
            }

            return 0.0f;
        }


        /// <summary>
        /// Uses the same first-match subset rule as GetTransitionBlendFactor and returns the entry
        /// itself, or null.
        /// </summary>
        public CameraShotKeyLayerTransitionDefinition GetLayerTransitionByTags(CameraShotKeyTransitionLayerTags layerTags)
        {
            if (this.LayerTransitions == null)
            {
                return null;
            }

            for (int index = 0; index < this.LayerTransitions.Count; ++index)
            {
                if ((this.LayerTransitions[index].LayerTags & layerTags) == layerTags)
                {
                    return this.LayerTransitions[index];
                }
            }

            return null;
        }
    }
}
