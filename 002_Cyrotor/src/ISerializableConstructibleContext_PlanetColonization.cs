/*
 * Extends the serializable constructible context with a Planet entity used for colonization.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
public interface ISerializableConstructibleContext_PlanetColonization 
  : ISerializableConstructibleContext, IConstructibleContext, ISerializable, ICostResolutionContext, IGameEntity
{
  IGameEntity Planet
  {
    get;
  }
}
