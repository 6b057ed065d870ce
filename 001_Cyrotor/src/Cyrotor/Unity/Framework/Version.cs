namespace Cyrotor.Unity.Framework
{
    using System;

    /// <summary>
    /// The version of the application. Two versions are equal when their numbers are (the label and
    /// the access level aside); ToLong packs the numbers into one long (for the lobby data) and the
    /// long constructor unpacks them. A save keeps it as its text.
    /// </summary>
    public class Version : Cyrotor.Serialization.IStringConvertible<Version>
    {
        public Version()
        {
        }

        public Version(long value)
        {
            this.Major = (int)((value >> 56) & 0xFF);
            this.Minor = (int)((value >> 48) & 0xFF);
            this.Build = (int)((value >> 40) & 0xFF);
            this.Revision = (int)((value >> 8) & 0xFFFFFFFF);
            this.Serial = (int)(value & 0xFF);
        }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public int Revision { get; set; }

        public int Serial { get; set; }

        public string Label { get; set; }

        public Accessibility Accessibility { get; set; }

        public static bool operator ==(Version left, Version right)
        {
            if (object.ReferenceEquals(left, null) || object.ReferenceEquals(right, null))
            {
                return object.ReferenceEquals(left, right);
            }

            return left.ToLong() == right.ToLong();
        }

        public static bool operator !=(Version left, Version right)
        {
            return !(left == right);
        }

        public long ToLong()
        {
            return ((long)(this.Major & 0xFF) << 56) | ((long)(this.Minor & 0xFF) << 48) | ((long)(this.Build & 0xFF) << 40) | ((this.Revision & 0xFFFFFFFFL) << 8) | (long)(this.Serial & 0xFF);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Version);
        }

        public override int GetHashCode()
        {
            return this.ToLong().GetHashCode();
        }

        /// <summary>
        /// Formats the version: {0} major, {1} minor, {2} build, {3} revision, {4} serial, {5} label.
        /// </summary>
        public string ToString(string format)
        {
            return string.Format(format, this.Major, this.Minor, this.Build, this.Revision, this.Serial, this.Label);
        }

        public override string ToString()
        {
            string text = string.Format("{0}.{1}.{2}.{3}.{4}", this.Major, this.Minor, this.Build, this.Revision, this.Serial);
            return string.IsNullOrEmpty(this.Label) ? text : text + " " + this.Label;
        }

        public string ConvertToString()
        {
            return this.ToString();
        }

        /// <summary>
        /// Reads the text that ToString writes: five numbers, then the label after a space.
        /// </summary>
        public Version ConvertFromString(string value)
        {
            string[] parts = value.Split(new char[] { ' ' }, 2);
            int[] numbers = Array.ConvertAll(parts[0].Split('.'), int.Parse);
            return new Version { Major = numbers[0], Minor = numbers[1], Build = numbers[2], Revision = numbers[3], Serial = numbers[4], Label = parts.Length > 1 ? parts[1] : null };
        }
    }
}
