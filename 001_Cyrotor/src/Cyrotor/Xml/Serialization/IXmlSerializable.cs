namespace Cyrotor.Xml.Serialization
{
	/// <summary>
	/// An object that writes itself through the framework's XmlWriter and reads itself back through
	/// its XmlReader (XmlWriter.WriteElementSerializable / XmlReader.ReadElementSerializable). WriteXml
	/// writes inside the element the writer has opened; ReadXml starts on that element.
	/// </summary>
	public interface IXmlSerializable
	{
		void ReadXml(XmlReader reader);

		void WriteXml(XmlWriter writer);
	}
}
