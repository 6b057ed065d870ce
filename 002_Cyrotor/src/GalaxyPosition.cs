/*
 * Stores a 2D position on the galaxy's x/z plane, with Y holding the Unity z coordinate, and
 * converts implicitly to and from Vector3 and Vector2. Provides vector arithmetic, distances,
 * equality within a tolerance, a locale-independent string form that can be read back, and
 * attribute serialization of X and Y.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using System;
using System.Globalization;
using UnityEngine;

[ObjectExtension.DumpableStruct]
public struct GalaxyPosition : IStringConvertible<GalaxyPosition>, ISerializable
{
    public static GalaxyPosition Zero = new GalaxyPosition(0f, 0f);

    public float X;

    public float Y;

    public GalaxyPosition(float x, float y)
    {
        this.X = x;
        this.Y = y;
    }

    /// <summary>
    /// The Vector3 y is dropped and z becomes Y, so (3, 5, 7) gives (3, 7).
    /// </summary>
    public GalaxyPosition(Vector3 position)
    {
        this.X = position.x;
        this.Y = position.z;
    }

    public GalaxyPosition(Vector2 position)
    {
        this.X = position.x;
        this.Y = position.y;
    }

    public GalaxyPosition Normalized
    {
        get
        {
            float magnitude = this.Magnitude;
            // Returns Zero for a zero-length position instead of dividing by zero.
            if (magnitude == 0f)
            {
                return GalaxyPosition.Zero;
            }

            return new GalaxyPosition(this.X / magnitude, this.Y / magnitude);
        }
    }

    public float Magnitude
    {
        get
        {
            return (float)Math.Sqrt(this.X * this.X + this.Y * this.Y);
        }
    }

    /// <summary>
    /// Skips the square root, which is enough when only comparing lengths.
    /// </summary>
    public float SquareMagnitude
    {
        get
        {
            return this.X * this.X + this.Y * this.Y;
        }
    }

    public static implicit operator Vector3(GalaxyPosition position)
    {
        // Converts back to 3D with y set to 0, the inverse of the Vector3 constructor.
        return new Vector3(position.X, 0f, position.Y);
    }

    public static implicit operator GalaxyPosition(Vector3 position)
    {
        return new GalaxyPosition(position);
    }

    public static implicit operator Vector2(GalaxyPosition position)
    {
        return new Vector3(position.X, position.Y);
    }

    public static implicit operator GalaxyPosition(Vector2 position)
    {
        return new GalaxyPosition(position);
    }

    public static GalaxyPosition operator -(GalaxyPosition position1, GalaxyPosition position2)
    {
        return new GalaxyPosition(position1.X - position2.X, position1.Y - position2.Y);
    }

    public static GalaxyPosition operator +(GalaxyPosition position1, GalaxyPosition position2)
    {
        return new GalaxyPosition(position1.X + position2.X, position1.Y + position2.Y);
    }

    public static GalaxyPosition operator *(float factor, GalaxyPosition position)
    {
        return new GalaxyPosition(factor * position.X, factor * position.Y);
    }

    public static GalaxyPosition operator *(GalaxyPosition position, float factor)
    {
        return new GalaxyPosition(factor * position.X, factor * position.Y);
    }

    public static bool operator ==(GalaxyPosition left, GalaxyPosition right)
    {
        // Mathf.Approximately compares each coordinate within a small tolerance, so positions that
        // differ only by rounding error count as equal.
        return Mathf.Approximately(left.X, right.X) && Mathf.Approximately(left.Y, right.Y);
    }

    public static bool operator !=(GalaxyPosition left, GalaxyPosition right)
    {
        return !(left == right);
    }

    public static float Distance(GalaxyPosition a, GalaxyPosition b)
    {
        float dx = a.X - b.X;
        float dy = a.Y - b.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    public static float SqrDistance(GalaxyPosition a, GalaxyPosition b)
    {
        float dx = a.X - b.X;
        float dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    public override string ToString()
    {
        return string.Format("GalaxyPosition({0},{1})", X, Y);
    }

    public string ToString(int decimals)
    {
        return string.Format("({0},{1})", X.ToString(decimals, false, false), Y.ToString(decimals, false, false));
    }

    public string ConvertToString()
    {
        // The "R" format with invariant culture writes each float so it can be read back the same
        // in any locale: (1.5, -2) becomes "(1.5,-2)".
        return string.Format("({0},{1})", this.X.ToString("R", CultureInfo.InvariantCulture), this.Y.ToString("R", CultureInfo.InvariantCulture));
    }

    public GalaxyPosition ConvertFromString(string value)
    {
        // Expects exactly the ConvertToString format: the outer characters are cut off and the
        // rest is split on the comma, so "(1.5,-2)" yields 1.5 and -2. The result is returned and
        // this instance is left unchanged.
        value = value.Substring(1, value.Length - 2);
        string[] parts = value.Split(new[] { ',' });
        float x = (System.Single)Convert.ChangeType(parts[0], typeof(float), CultureInfo.InvariantCulture);
        float y = (System.Single)Convert.ChangeType(parts[1], typeof(float), CultureInfo.InvariantCulture);
        return new GalaxyPosition(x, y);
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // The returned values are assigned back, so when reading, the fields take the serialized
        // values.
        this.X = serializer.SerializeAttribute<Single>("X", this.X);
        this.Y = serializer.SerializeAttribute<Single>("Y", this.Y);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
