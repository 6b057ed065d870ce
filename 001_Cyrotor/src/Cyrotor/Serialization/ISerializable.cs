/*
 * Splits serialization of a type into an attribute pass and an element pass, and gives each pass a
 * version provider.
 */
namespace Cyrotor.Serialization
{
	public interface ISerializable
	{
		void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);
		void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);
	}
}
