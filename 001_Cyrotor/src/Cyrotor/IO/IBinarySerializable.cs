using System.IO;

namespace Cyrotor.IO
{
	/// <summary>
	/// An object that writes itself to a BinaryWriter and reads itself back, field by field in the
	/// same order, from a BinaryReader (orders and entity actions sent over the network).
	/// </summary>
	public interface IBinarySerializable
	{
		void Serialize(BinaryWriter writer);

		void Deserialize(BinaryReader reader);
	}
}
