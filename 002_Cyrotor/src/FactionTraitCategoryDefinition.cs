/*
 * Category data record read from XML, with an IsSubstitute flag.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class FactionTraitCategoryDefinition : DatatableElement
{
	[XmlAttribute("IsSubstitute")]
	public virtual bool IsSubstitute { get; set; }
}
