/*
 * Exposes one read-only flag, SkipSerialization, on the implementing type.
 */
namespace Cyrotor.Serialization
{
	public interface ISerializationFilter
	{
		bool SkipSerialization { get; }
	}
}
