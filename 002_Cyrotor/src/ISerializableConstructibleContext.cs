/*
 * Combines the constructible, cost resolution and game entity contracts with binary Pack and
 * Unpack methods and an OnLoadGame hook.
 */
using System.IO;
using Cyrotor.Serialization;
public interface ISerializableConstructibleContext 
  : IConstructibleContext, ISerializable, ICostResolutionContext, IGameEntity
{
  void Pack(BinaryWriter writer);

  void Unpack(BinaryReader reader);

  void OnLoadGame(Game game);
}
