using System;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// The version of a serialized class, handed to its SerializeAttributes/SerializeElements through
	/// IVersionProvider. Data written before the class had a version, or by an older one, reads back
	/// with that older number (0 when none was written), and the class gates its newer members on it.
	/// A subclass without its own attribute shares the version of its nearest versioned base; where
	/// the parts of a partial class repeat it, the highest number counts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = true, Inherited = true)]
	public class SerializationVersionAttribute : Attribute
	{
		public SerializationVersionAttribute(uint version)
		{
			Version = version;
		}

		public uint Version { get; private set; }
	}
}
