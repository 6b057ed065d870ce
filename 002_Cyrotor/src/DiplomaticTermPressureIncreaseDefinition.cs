/*
 * A definition whose Value comes from the XML attribute named after the property. The definition
 * builds pressure increase terms, and each term copies that Value.
 */
using System.Xml.Serialization;

using Cyrotor;

public class DiplomaticTermPressureIncreaseDefinition : DiplomaticTermDefinition
{
  public DiplomaticTermPressureIncreaseDefinition()
  { }

  [XmlAttribute]
  public int Value { get; set; }

  public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
  {
    return new DiplomaticTermPressureIncrease(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
  }
}
