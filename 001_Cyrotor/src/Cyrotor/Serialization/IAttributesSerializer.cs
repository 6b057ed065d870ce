/*
 * Serializes named attributes under a Mode; SerializeAttribute returns a value of the same type T
 * that it takes.
 */
namespace Cyrotor.Serialization
{
	public interface IAttributesSerializer
	{
		Serializer.SerializationMode Mode { get; }
		T SerializeAttribute<T>(string attributeName, T value);
	}
}
