namespace Cyrotor.Unity.Serialization
{
	using System;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Hands out one cached XmlSerializer per type, registered by <see cref="SerializationManager"/>.
	/// </summary>
	public interface ISerializationService : IService
	{
		XmlSerializer GetXmlSerializer<T>();

		XmlSerializer GetXmlSerializer<T>(Type[] extraTypes);
	}
}
