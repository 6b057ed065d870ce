/*
 * Reads an XML file into an instance of the type argument with XmlSerializer, returning null when
 * the file does not exist.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CoreUtils
{
	public class XmlFileImporter<ProductType> where ProductType : class
	{
		#region Constructors

		public XmlFileImporter()
		{
		}

		#endregion

		#region Methods

		public static ProductType ImportFromFile(string pathToFile)
		{
			if (!File.Exists(pathToFile))
				return null;

			XmlSerializer deserializer = new XmlSerializer(typeof(ProductType));
			using (Stream stream = File.OpenRead(pathToFile))
			{
				XmlReader reader = XmlReader.Create(stream);
				if (reader == null)
					return null;

				// The as cast gives null instead of an exception when the result is not a
				// ProductType.
				ProductType factoryBonusInformationList = deserializer.Deserialize(reader) as ProductType;
				reader.Close();

				return factoryBonusInformationList;
			}
		}

		#endregion
	}
}
