using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// A Quaternion that serializes as its X, Y, Z and W attributes, as SerializableVector3 does for a
	/// Vector3. It converts to and from Quaternion without loss, and rotates a vector as a Quaternion does.
	/// </summary>
	public struct SerializableQuaternion : ISerializable
	{
		public SerializableQuaternion(Quaternion quaternion)
		{
			X = quaternion.x;
			Y = quaternion.y;
			Z = quaternion.z;
			W = quaternion.w;
		}

		[XmlAttribute("X")]
		public float X { get; set; }

		[XmlAttribute("Y")]
		public float Y { get; set; }

		[XmlAttribute("Z")]
		public float Z { get; set; }

		[XmlAttribute("W")]
		public float W { get; set; }

		public static implicit operator Quaternion(SerializableQuaternion quaternion)
		{
			return new Quaternion(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
		}

		public static implicit operator SerializableQuaternion(Quaternion quaternion)
		{
			return new SerializableQuaternion(quaternion);
		}

		public static Vector3 operator *(SerializableQuaternion rotation, Vector3 point)
		{
			return (Quaternion)rotation * point;
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			X = serializer.SerializeAttribute("X", X);
			Y = serializer.SerializeAttribute("Y", Y);
			Z = serializer.SerializeAttribute("Z", Z);
			W = serializer.SerializeAttribute("W", W);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
