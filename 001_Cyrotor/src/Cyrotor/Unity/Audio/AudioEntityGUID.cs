namespace Cyrotor.Unity.Audio
{
    using System;

    /// <summary>
    /// Represents an unique identifaction number of an audio entity.
    /// </summary>
    public struct AudioEntityGUID : IComparable<AudioEntityGUID>
    {
        #region Static Fields

        /// <summary>
        /// Zero is the sentinel that IsValid rejects. It is built through the implicit conversion
        /// from uint.
        /// </summary>
        public static readonly AudioEntityGUID Zero = 0U;

        #endregion Static Fields

        #region Fields

        private readonly uint guid;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioEntityGUID"/> struct.
        /// </summary>
        /// <param name="guid">The unique identifaction number.</param>
        public AudioEntityGUID(uint guid)
        {
            this.guid = guid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioEntityGUID"/> struct.
        /// </summary>
        /// <param name="guid">The unique identifaction number.</param>
        public AudioEntityGUID(AudioEntityGUID guid)
        {
            this.guid = guid.guid;
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this GUID is valid.
        /// </summary>
        public bool IsValid { get { return this != Zero; } }

        #endregion Properties

        #region Operators

        /// <summary>
        /// Implicit convertion.
        /// </summary>
        /// <param name="guid">
        /// The guid.
        /// </param>
        /// <returns>
        /// The <see cref="uint"/>.
        /// </returns>
        public static implicit operator uint(AudioEntityGUID guid)
        {
            // Conversions in both directions let a GUID and a uint be used interchangeably, for
            // example in comparisons with literals.
            return guid.guid;
        }

        /// <summary>
        /// Implicit convertion.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        public static implicit operator AudioEntityGUID(uint x)
        {
            return new AudioEntityGUID(x);
        }

        /// <summary>
        /// Equality depends only on the wrapped number.
        /// </summary>
        public static bool operator ==(AudioEntityGUID x, AudioEntityGUID y)
        {
            return x.guid == y.guid;
        }

        public static bool operator !=(AudioEntityGUID x, AudioEntityGUID y)
        {
            return x.guid != y.guid;
        }

        #endregion Operators

        #region Public Methods and Operators

        /// <summary>
        /// The compare to.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int CompareTo(AudioEntityGUID x)
        {
            // Ordering follows the unsigned value, so Zero sorts first.
            return this.guid.CompareTo(x.guid);
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Equals(object x)
        {
            // A null reference, including a boxed null, is never equal to this GUID.
            if (ReferenceEquals(x, null))
            {
                return false;
            }

            // Both a boxed GUID and a boxed uint are accepted. A boxed int such as 5 is not a
            // uint, so it returns false even when the value matches.
            if (x is AudioEntityGUID)
            {
                return ((AudioEntityGUID)x).guid == this.guid;
            }
            
            if (x is uint)
            {
                return (uint)x == this.guid;
            }

            return false;
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash equals the uint's hash, which keeps it consistent with Equals accepting a
            // boxed uint.
            return this.guid.GetHashCode();
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // Prints the plain decimal number, for example "42".
            return this.guid.ToString();
        }

        #endregion Public Methods and Operators
    }
}
