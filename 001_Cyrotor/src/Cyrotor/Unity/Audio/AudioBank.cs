/*
 * Serialized asset that names an audio bank by an integer ID, a name, or both. It counts as valid
 * when either one is set.
 */
namespace Cyrotor.Unity.Audio
{
    using System;

    using UnityEngine;

    public class AudioBank : ScriptableObject, IEquatable<AudioBank>
    {
        #region Instance Variables

        [SerializeField]
        private int bankID;

        [SerializeField]
        private string bankName = string.Empty;

        #endregion

        #region Instance Properties

        /// <summary>
        /// Casts the serialized int to uint, so -1 reads as 4294967295.
        /// </summary>
        public uint BankID { get { return (uint)this.bankID; } }

        public string BankName { get { return this.bankName; } internal set { this.bankName = value; } }

        public bool IsValid { get { return this.IsIDValid || this.IsNameValid; } }

        internal bool IsIDValid { get { return this.bankID != (uint)0; } }

        internal bool IsNameValid { get { return string.IsNullOrEmpty(this.bankName) == false; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// IDs decide equality only when both are non-zero and match; otherwise names decide. IDs 5
        /// and 7 with the name "Music" on both compare equal. A null other throws.
        /// </summary>
        public bool Equals(AudioBank other)
        {
            if (this.IsIDValid && other.IsIDValid && this.BankID == other.BankID)
            {
                return true;
            }

            return this.BankName == other.BankName;
        }

        #endregion
    }
}
