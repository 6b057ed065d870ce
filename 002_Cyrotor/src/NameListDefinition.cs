/*
 * Datatable entry holding name fragments; the generator picks one at random by index.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class NameListDefinition : DatatableElement
{
	public NameListDefinition()
	{
	}

	[XmlElement(Type = typeof(string), ElementName = "NameFragment")]
	public string[] NameFragments { get; set; }
}
