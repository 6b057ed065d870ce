/*
 * A term that resets the diplomatic pressure each of the two empires holds toward the other. Two
 * of these terms count as equal when their runtime types match.
 */
using Cyrotor.Serialization;

public class DiplomaticTermPressureReduction : DiplomaticTerm, IDiplomaticTermManagement
{
  public DiplomaticTermPressureReduction(DiplomaticTermPressureReductionDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
  { }

  protected DiplomaticTermPressureReduction()
  { }

  /// <summary>
  /// Equality compares exact runtime types, so a subclass instance is not equal to a base one.
  /// </summary>
  public override bool Equals(DiplomaticTerm other)
  {
    return this.GetType() == other.GetType();
  }

	/// <summary>
	/// Both directions are reset, so neither empire keeps any pressure toward the other.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
  {
		DepartmentOfForeignAffairs providerForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		DepartmentOfForeignAffairs receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Game.Assert(receiverForeignAffairs != null && providerForeignAffairs != null);
		providerForeignAffairs.ResetDiplomaticPressureValueTowardEmpire(this.EmpireWhichReceives);
		receiverForeignAffairs.ResetDiplomaticPressureValueTowardEmpire(this.EmpireWhichProvides);
  }
}
