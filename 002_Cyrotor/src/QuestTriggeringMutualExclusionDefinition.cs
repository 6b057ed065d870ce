/*
 * Definition holding the list of subcategory names, read from SubCategory elements.
 */
using System.Xml.Serialization;

public class QuestTriggeringMutualExclusionDefinition : DatatableElement
{
  [XmlElement(ElementName="SubCategory", Type=typeof(string))]
  public string[] SubCategories { get; set; }
}
