/*
 * Supplies an unsigned version number, the kind of provider that ISerializable's two methods
 * receive.
 */
namespace Cyrotor.Serialization
{
	public interface IVersionProvider
	{
		uint GetVersionNumber();
	}
}
