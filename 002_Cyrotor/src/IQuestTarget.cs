/*
 * Declares a serializable quest target that can be tested for equality with another quest target.
 */
using Cyrotor;
using Cyrotor.Serialization;
public interface IQuestTarget : ISerializable
{
  bool Equals(IQuestTarget other);
}
