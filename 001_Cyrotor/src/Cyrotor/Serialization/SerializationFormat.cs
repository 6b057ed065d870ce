/*
 * Names the two serialization formats; Xml is 0, so an unset field reads as Xml.
 */
namespace Cyrotor.Serialization
{
	public enum SerializationFormat : int
	{
		Xml = 0,
		Binary = 1,
	}
}
