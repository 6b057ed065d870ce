/*
 * Converts a value to a string and back; T is covariant because it only appears as a result.
 */
namespace Cyrotor.Serialization
{
	public interface IStringConvertible<out T>
	{
		string ConvertToString();
		T ConvertFromString(string value);
	}
}
