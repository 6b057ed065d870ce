/*
 * Lets a weight table act as a datatable element whose Name is rebuilt from TableName on every
 * read.
 */
using System.Xml.Serialization;

[XmlRoot("GalaxyGeneratorWeightTable")]
[XmlType("GalaxyGeneratorWeightTable")]
public class GalaxyGeneratorWeightTableDefinition : Generator.WeightTable, Cyrotor.Unity.Framework.IDatatableElement
{
	[XmlIgnore]
	public Cyrotor.StaticString Name
	{
		get
		{
			return new Cyrotor.StaticString(this.TableName);
		}
	}

	public void PostDeserialization()
	{
	}
}
