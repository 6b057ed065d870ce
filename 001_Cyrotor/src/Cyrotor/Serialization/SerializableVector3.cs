using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// A Vector3 that serializes as its X, Y and Z attributes: in the XML datatables through
	/// [XmlElement(Type = typeof(SerializableVector3))] and in the saves through the framework's serializers.
	/// It converts to and from Vector3 without loss.
	/// </summary>
	public struct SerializableVector3 : ISerializable
	{
		public SerializableVector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public SerializableVector3(Vector3 vector)
			: this(vector.x, vector.y, vector.z)
		{
		}

		[XmlAttribute("X")]
		public float X { get; set; }

		[XmlAttribute("Y")]
		public float Y { get; set; }

		[XmlAttribute("Z")]
		public float Z { get; set; }

		public static implicit operator Vector3(SerializableVector3 vector)
		{
			return new Vector3(vector.X, vector.Y, vector.Z);
		}

		public static implicit operator SerializableVector3(Vector3 vector)
		{
			return new SerializableVector3(vector);
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			X = serializer.SerializeAttribute("X", X);
			Y = serializer.SerializeAttribute("Y", Y);
			Z = serializer.SerializeAttribute("Z", Z);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
