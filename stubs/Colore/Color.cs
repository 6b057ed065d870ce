// Stand-in for Colore's Color: an RGB colour of three bytes, made from bytes or from channels in 0-1.
using System;

namespace Corale.Colore.Core
{
    public struct Color : IEquatable<Color>
    {
        public Color(byte red, byte green, byte blue)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
        }

        public Color(double red, double green, double blue)
            : this(ToByte(red), ToByte(green), ToByte(blue))
        {
        }

        public byte R { get; private set; }

        public byte G { get; private set; }

        public byte B { get; private set; }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }

        public bool Equals(Color other)
        {
            return this.R == other.R && this.G == other.G && this.B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this.Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return (this.R << 16) | (this.G << 8) | this.B;
        }

        private static byte ToByte(double channel)
        {
            return (byte)Math.Round(Math.Max(0.0, Math.Min(1.0, channel)) * 255.0);
        }
    }
}
