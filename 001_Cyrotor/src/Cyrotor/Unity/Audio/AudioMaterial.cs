/*
 * A data asset that names a sound event by id, by name or by both. Emitters and modules post it,
 * and equality compares ids first.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    public class AudioMaterial : ScriptableObject, IEquatable<AudioMaterial>
    {
        [SerializeField]
        private int eventID;

        [SerializeField]
        private string eventName = string.Empty;

        /// <summary>
        /// The serialized int is reinterpreted as uint, so -1 reads as 4294967295.
        /// </summary>
        public uint EventID
        {
            get { return (uint)this.eventID; }
            private set { this.eventID = (int)value; }
        }

        public string EventName
        {
            get { return this.eventName; }
            internal set { this.eventName = value; }
        }

        public bool IsValid
        {
            get { return this.IsIDValid || this.IsNameValid; }
        }

        internal bool IsIDValid
        {
            get { return this.eventID != 0; }
        }

        internal bool IsNameValid
        {
            get { return !string.IsNullOrEmpty(this.eventName); }
        }

        #region IEquatable<AudioMaterial> Members

        /// <summary>
        /// Ids decide only when both are non-zero and equal. Differing ids fall through to the name
        /// test, so assets with ids 5 and 7 but the same name are equal.
        /// </summary>
        public bool Equals(AudioMaterial other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.IsIDValid && other.IsIDValid && this.EventID == other.EventID)
            {
                return true;
            }

            // default on name comparison
            return this.EventName == other.eventName;
        }

        #endregion
    }
}
