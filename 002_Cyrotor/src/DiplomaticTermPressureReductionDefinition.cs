/*
 * A definition that builds pressure reduction terms, each holding this definition and the three
 * given empires.
 */
using System.Xml.Serialization;

using Cyrotor;

public class DiplomaticTermPressureReductionDefinition : DiplomaticTermDefinition
{
  public DiplomaticTermPressureReductionDefinition()
  { }

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
  {
    return new DiplomaticTermPressureReduction(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
  }
}
