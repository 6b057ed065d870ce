/*
 * Holds one key of a camera shot as XML-serializable data: when it starts, the field of view, a
 * fixed camera pose, and optional target offsets that either place the camera relative to followed
 * targets or aim it at looked-at targets. The TargetFilter and TargetOffset properties read and
 * write through the main offset objects, so the flat XML elements and the nested offset objects
 * share the same state. Clone gives the copy its own transition and offset objects. IsValid
 * resolves targets at a given time and builds the camera position first, then the orientation from
 * that position. It then rejects the key when a target is missing or when an occluder's bounds lie
 * on the view ray nearer than the main target.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;


namespace Cyrotor.Unity.Cinematic
{
    /// <summary>
    /// A null MainTargetToFollowOffset makes IsValid use CameraPosition, and a null
    /// MainTargetOffset makes it use CameraRotation; otherwise the camera pose comes from resolved
    /// targets.
    /// </summary>
    public class CameraShotKeyDefinition : ICloneable
    {
        public CameraShotKeyDefinition()
            : this(0.0f)
        {
        }


        /// <summary>
        /// Starts with a 40 field of view, identity rotation and up along world Y, and no main
        /// offsets or transition, so a fresh key is a fixed-pose key.
        /// </summary>
        public CameraShotKeyDefinition(float startTimeRatio)
        {
            StartTimeRatio = startTimeRatio;
            FieldOfView = 40.0f;
            TargetOffset = Vector3.zero;
            TargetToFollowOffset = Vector3.zero;
            CameraLocalOffset = Vector3.zero;
            CameraPosition = Vector3.zero;
            CameraRotation = Quaternion.identity;
            UpVector = Vector3.up;
            Transition = null;
        }


        [XmlAttribute("StartTimeRatio")]
        public float StartTimeRatio { get; set; }

        /// <summary>
        /// Sets the point the camera looks at in IsValid: the resolved target's position plus this
        /// offset.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetOffsetDefinition), ElementName = "MainTargetOffset")]
        public CameraTargetOffsetDefinition MainTargetOffset { get; set; }

        /// <summary>
        /// Sets the camera position in IsValid: the resolved follow target's position plus this
        /// offset.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetOffsetDefinition), ElementName = "MainTargetToFollowOffset")]
        public CameraTargetOffsetDefinition MainTargetToFollowOffset { get; set; }

        /// <summary>
        /// In IsValid, only the offset vector of each entry is added to the look-at point, and the
        /// entry's own target position is dropped; any entry whose target can't be resolved makes
        /// the key invalid.
        /// </summary>
        [XmlArray("AdditionalTargetOffsets")]
        [XmlArrayItem(Type = typeof(CameraTargetOffsetDefinition), ElementName = "AdditionalTargetOffset")]
        public List<CameraTargetOffsetDefinition> AdditionalTargetOffsets { get; set; }

        /// <summary>
        /// Each entry's offset vector is added to the camera position the same way, e.g. main
        /// result (0,2,5) plus entries (1,0,0) and (0,1,0) gives (1,3,5).
        /// </summary>
        [XmlArray("AdditionalTargetToFollowOffsets")]
        [XmlArrayItem(Type = typeof(CameraTargetOffsetDefinition), ElementName = "AdditionalTargetToFollowOffset")]
        public List<CameraTargetOffsetDefinition> AdditionalTargetToFollowOffsets { get; set; }

        /// <summary>
        /// The getter returns null when there is no main offset. The setter creates
        /// MainTargetOffset on demand, so reading this element from XML alone is enough to switch
        /// the key to target-based orientation.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetFilterDefinition), ElementName = "TargetFilter")]
        public CameraTargetFilterDefinition TargetFilter
        {
            get
            {
                if (this.MainTargetOffset != null)
                {
                    return this.MainTargetOffset.TargetFilter;
                }

                return null;
            }
            set
            {
                if (this.MainTargetOffset == null)
                {
                    this.MainTargetOffset = new CameraTargetOffsetDefinition();
                }

                this.MainTargetOffset.TargetFilter = value;
            }
        }

        /// <summary>
        /// Same forwarding as TargetFilter, but into MainTargetToFollowOffset, which drives the
        /// camera position.
        /// </summary>
        [XmlElement(Type = typeof(CameraTargetFilterDefinition), ElementName = "TargetToFollowFilter")]
        public CameraTargetFilterDefinition TargetToFollowFilter
        {
            get
            {
                if (this.MainTargetToFollowOffset != null)
                {
                    return this.MainTargetToFollowOffset.TargetFilter;
                }

                return null;
            }
            set
            {
                if (this.MainTargetToFollowOffset == null)
                {
                    this.MainTargetToFollowOffset = new CameraTargetOffsetDefinition();
                }

                this.MainTargetToFollowOffset.TargetFilter = value;
            }
        }

        [XmlAttribute("FieldOfView")]
        public float FieldOfView { get; set; }

        /// <summary>
        /// Reads zero without a main offset. A write is kept only if MainTargetOffset already
        /// exists, for instance after the TargetFilter setter has created it.
        /// </summary>
        [XmlElement(Type = typeof(SerializableVector3), ElementName = "TargetOffset")]
        public SerializableVector3 TargetOffset
        {
            get
            {
                if (this.MainTargetOffset != null)
                {
                    return this.MainTargetOffset.TargetOffset;
                }

                return Vector3.zero;
            }
            set
            {
                if (this.MainTargetOffset != null)
                {
                    this.MainTargetOffset.TargetOffset = value;
                }
            }
        }

        /// <summary>
        /// Same rule as TargetOffset, applied to MainTargetToFollowOffset.
        /// </summary>
        [XmlElement(Type = typeof(SerializableVector3), ElementName = "TargetToFollowOffset")]
        public SerializableVector3 TargetToFollowOffset
        {
            get
            {
                if (this.MainTargetToFollowOffset != null)
                {
                    return this.MainTargetToFollowOffset.TargetOffset;
                }

                return Vector3.zero;
            }
            set
            {
                if (this.MainTargetToFollowOffset != null)
                {
                    this.MainTargetToFollowOffset.TargetOffset = value;
                }
            }
        }

        [XmlElement(Type = typeof(SerializableVector3), ElementName = "CameraLocalOffset")]
        public SerializableVector3 CameraLocalOffset { get; set; }

        [XmlElement(Type = typeof(SerializableVector3), ElementName = "CameraPosition")]
        public SerializableVector3 CameraPosition { get; set; }

        [XmlElement(Type = typeof(SerializableQuaternion), ElementName = "CameraRotation")]
        public SerializableQuaternion CameraRotation { get; set; }

        /// <summary>
        /// An Euler-angle view of CameraRotation in degrees. Setting it replaces CameraRotation, so
        /// when both elements are read, the last one read wins. Unity reports angles in 0 to 360,
        /// so -90 about Y reads back as 270.
        /// </summary>
        [XmlElement(Type = typeof(SerializableVector3), ElementName = "CameraEuler")]
        public SerializableVector3 CameraEuler
        {
            get
            {
                return ((Quaternion)CameraRotation).eulerAngles;
            }
            set
            {
                CameraRotation = Quaternion.Euler(value);
            }
        }

        [XmlElement(Type = typeof(SerializableVector3), ElementName = "UpVector")]
        public SerializableVector3 UpVector { get; set; }

        [XmlElement(Type = typeof(CameraShotKeyTransitionDefinition), ElementName = "Transition")]
        public CameraShotKeyTransitionDefinition Transition { get; set; }


        /// <summary>
        /// Stores the reference as given, with no copy.
        /// </summary>
        public void SetTransition(CameraShotKeyTransitionDefinition transition)
        {
            this.Transition = transition;
        }


        /// <summary>
        /// MemberwiseClone shares reference members, so the transition, both main offsets and every
        /// list entry are cloned. TargetFilter lives inside MainTargetOffset and is copied with it.
        /// Null members stay null.
        /// </summary>
        public object Clone()
        {
            CameraShotKeyDefinition clone = (CameraShotKeyDefinition)this.MemberwiseClone();
            if (this.Transition != null)
            {
                clone.Transition = (CameraShotKeyTransitionDefinition)this.Transition.Clone();
            }
            if (this.MainTargetOffset != null)
            {
                clone.MainTargetOffset = this.MainTargetOffset.Clone() as CameraTargetOffsetDefinition;
            }
            if (this.MainTargetToFollowOffset != null)
            {
                clone.MainTargetToFollowOffset = this.MainTargetToFollowOffset.Clone() as CameraTargetOffsetDefinition;
            }
            if (this.AdditionalTargetOffsets != null)
            {
                clone.AdditionalTargetOffsets = new List<CameraTargetOffsetDefinition>(this.AdditionalTargetOffsets.Count);
                for (int i = 0; i < this.AdditionalTargetOffsets.Count; ++i)
                {
                    clone.AdditionalTargetOffsets.Add(this.AdditionalTargetOffsets[i].Clone() as CameraTargetOffsetDefinition);
                }
            }
            if (this.AdditionalTargetToFollowOffsets != null)
            {
                clone.AdditionalTargetToFollowOffsets = new List<CameraTargetOffsetDefinition>(this.AdditionalTargetToFollowOffsets.Count);
                for (int i = 0; i < this.AdditionalTargetToFollowOffsets.Count; ++i)
                {
                    clone.AdditionalTargetToFollowOffsets.Add(this.AdditionalTargetToFollowOffsets[i].Clone() as CameraTargetOffsetDefinition);
                }
            }

            return clone;
        }


        /// <summary>
        /// Returns false when any configured target can't be resolved at the time, or when an
        /// occluder blocks the view. Returns true early, with no occlusion test, when any resolved
        /// target can't be anticipated by the director. The parameters are passed unchanged to
        /// every target and offset lookup. occlusionTargets must be non-null whenever the occlusion
        /// loop runs.
        /// </summary>
        public bool IsValid(double time, List<ICameraTarget> availableTargets, List<ICameraTarget> occlusionTargets, params object[] parameters)
        {
            Vector3 shotKeyPosition = Vector3.zero;
            Quaternion shotKeyOrientation = Quaternion.identity;
            GameEntityGUID shotKeyOcclusionGUID = GameEntityGUID.Zero;
            // Caps the occlusion test range: it becomes the smaller of 100 and the distance to the
            // main look-at target, e.g. 30 for a target 30 away and 100 for one 250 away. It stays
            // 100 when the orientation is fixed.
            float shotKeyDistance = 100.0f;

            ICameraTarget target = null;
            ICameraTarget targetToFollow = null;

            bool isValid = true;

            // Position
            if (MainTargetToFollowOffset == null)
            {
                shotKeyPosition = (Vector3)this.CameraPosition;
            }
            else
            {
                Vector3 targetPosition = Vector3.zero;
                // Resolves the follow target. A null result means the position can't be built, so
                // the key is rejected at once.
                targetToFollow = MainTargetToFollowOffset.GetTargetAtTime(time, availableTargets, parameters);
                if (targetToFollow == null)
                {
                    return false;
                }

                // Not an immediate return: both targets are still resolved, so a missing target
                // can still yield false before the early true.
                if (!targetToFollow.CanPositionBeAnticipatedByDirector)
                {
                    isValid = false;
                }

                Vector3 targetPositionToFollow;
                // GetOffsetAtTime returns the offset and writes out the target's position, e.g.
                // target (0,0,10) with offset (0,2,-5) puts the camera at (0,2,5).
                Vector3 offset = MainTargetToFollowOffset.GetOffsetAtTime(time, targetToFollow, out targetPositionToFollow, parameters);
                shotKeyPosition = targetPositionToFollow + offset;

                if (AdditionalTargetToFollowOffsets != null)
                {
                    for (int index = 0; index < this.AdditionalTargetToFollowOffsets.Count; ++index)
                    {
                        Vector3 additionalTargetPositionToFollow;
                        ICameraTarget additionalTargetToFollow = this.AdditionalTargetToFollowOffsets[index].GetTargetAtTime(time, availableTargets, parameters);
                        if (additionalTargetToFollow == null)
                        {
                            return false;
                        }

                        if (!additionalTargetToFollow.CanPositionBeAnticipatedByDirector)
                        {
                            isValid = false;
                        }

                        Vector3 additionalOffset = this.AdditionalTargetToFollowOffsets[index].GetOffsetAtTime(time, additionalTargetToFollow, out additionalTargetPositionToFollow, parameters);
                        shotKeyPosition += additionalOffset;
                    }
                }
            }

            // Orientation
            if (MainTargetOffset == null)
            {
                shotKeyOrientation = (Quaternion)this.CameraRotation;
            }
            else
            {
                Vector3 targetPosition = Vector3.zero;
                // The orientation is built after the position because it aims from shotKeyPosition
                // toward the look-at point.
                target = MainTargetOffset.GetTargetAtTime(time, availableTargets, parameters);
                if (target == null)
                {
                    return false;
                }

                if (!target.CanPositionBeAnticipatedByDirector)
                {
                    isValid = false;
                }

                Vector3 primaryTargetPosition;
                Vector3 offset = MainTargetOffset.GetOffsetAtTime(time, target, out primaryTargetPosition, parameters);
                targetPosition = primaryTargetPosition + offset;

                // The distance is measured to the target's raw position, not to the offset look-at
                // point, so only occluders nearer than the target itself count.
                shotKeyOcclusionGUID = target.OcclusionGUID;
                float distanceFromCamera = Vector3.Distance(shotKeyPosition, primaryTargetPosition);
                shotKeyDistance = Mathf.Min(shotKeyDistance, distanceFromCamera);

                if (this.AdditionalTargetOffsets != null)
                {
                    for (int index = 0; index < this.AdditionalTargetOffsets.Count; ++index)
                    {
                        Vector3 additionalTargetPosition;
                        ICameraTarget additionalTarget = this.AdditionalTargetOffsets[index].GetTargetAtTime(time, availableTargets, parameters);
                        if (additionalTarget == null)
                        {
                            return false;
                        }

                        if (!additionalTarget.CanPositionBeAnticipatedByDirector)
                        {
                            isValid = false;
                        }

                        Vector3 additionalOffset = this.AdditionalTargetOffsets[index].GetOffsetAtTime(time, additionalTarget, out additionalTargetPosition, parameters);
                        targetPosition += additionalOffset;
                    }
                }

                // Aims the camera from its position toward the summed look-at point.
                Vector3 direction = Vector3.Normalize(targetPosition - shotKeyPosition);
                shotKeyOrientation = Quaternion.LookRotation(direction);
            }

            // A key with unpredictable target motion is accepted without the occlusion test.
            if (!isValid)
            {
                return true;
            }

            // Occlusion
            if (shotKeyDistance > 0.0f)
            {
                // Skipped when the camera sits exactly on the main target, which gives a distance
                // of zero.
                for (int occlusionIndex = 0; occlusionIndex < occlusionTargets.Count; ++occlusionIndex)
                {
                    ICameraTarget occluder = occlusionTargets[occlusionIndex];
                    // The main target's own occlusion volume is not treated as blocking it.
                    if (shotKeyOcclusionGUID == occluder.OcclusionGUID)
                    {
                        continue;
                    }

                    Vector3 position;
                    Quaternion rotation;
                    occluder.GetPositionAndRotationAtTime(time, out position, out rotation, false, 0);

                    // Moves the camera position and forward direction into the occluder's local
                    // frame, so its axis-aligned LocalBounds can be tested directly. Rotation
                    // keeps the direction at unit length, so the hit distance is in the same units
                    // as shotKeyDistance.
                    Quaternion inverseRotation = Quaternion.Inverse(rotation);
                    Vector3 localShotKeyPosition = shotKeyPosition - position;
                    localShotKeyPosition = inverseRotation * localShotKeyPosition;
                    Vector3 localShotKeyDirection = inverseRotation * (shotKeyOrientation * Vector3.forward);
                    // Occluders whose bounds contain the camera are ignored rather than counted as
                    // blocking.
                    if (!occluder.LocalBounds.Contains(localShotKeyPosition))
                    {
                        Ray ray = new Ray(localShotKeyPosition, localShotKeyDirection);
                        float intersectionDistance = 0.0f;
                        bool hasIntersection = occluder.LocalBounds.IntersectRay(ray, out intersectionDistance);
                        // A hit at or before the main target's distance, e.g. 12 against 30,
                        // rejects the key; a hit at 40 does not.
                        if (hasIntersection && intersectionDistance <= shotKeyDistance)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }
}
