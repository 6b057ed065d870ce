/*
 * Exposes a typed action context that is written to a BinaryWriter and read back from a
 * BinaryReader.
 */
using System.IO;

public interface IEntityActionContextOwner<T> where T : EntityActionContext
{
    T Context { get; }
    void SerializeContext(BinaryWriter writer);
    void DeserializeContext(BinaryReader reader);
}
