/*
 * A term that adds a fixed Value to the diplomatic pressure each side holds toward the other.
 * Value is copied from the definition, is packed and serialized with the term, and is the only
 * thing compared for equality.
 */
using System.IO;
using Cyrotor.Serialization;

public class DiplomaticTermPressureIncrease : DiplomaticTerm, IDiplomaticTermManagement
{
  public DiplomaticTermPressureIncrease(DiplomaticTermPressureIncreaseDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
  {
    this.Value = definition.Value;
  }

  protected DiplomaticTermPressureIncrease()
  { }

  public int Value { get; private set; }

  /// <summary>
  /// Value is written after the base data, and Unpack reads it back in the same order.
  /// </summary>
  public override void Pack(BinaryWriter writer)
  {
    base.Pack(writer);
    writer.Write(this.Value);
  }

  public override void Unpack(BinaryReader reader)
  {
    base.Unpack(reader);
    this.Value = reader.ReadInt32();
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
    this.Value = serializer.SerializeAttribute<int>("Value", this.Value);
  }

  /// <summary>
  /// Two pressure increase terms with the same Value are equal, even if their definitions differ.
  /// </summary>
  public override bool Equals(DiplomaticTerm other)
  {
    var diplomaticTermPressureIncrease = other as DiplomaticTermPressureIncrease;
    if (diplomaticTermPressureIncrease == null)
    {
      return false;
    }
    return diplomaticTermPressureIncrease.Value == this.Value;
  }

  /// <summary>
  /// The change is symmetric. With Value 5, the provider's pressure toward the receiver grows by 5
  /// and the receiver's pressure toward the provider grows by 5. A negative Value is passed through
  /// unchanged.
  /// </summary>
  void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
  {
		DepartmentOfForeignAffairs agency = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		DepartmentOfForeignAffairs receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
    Game.Assert(receiverForeignAffairs != null && agency != null);
    agency.AddDiplomaticPressureValueTowardEmpire(this.EmpireWhichReceives.Index, this.Value);
    receiverForeignAffairs.AddDiplomaticPressureValueTowardEmpire(this.EmpireWhichProvides.Index, this.Value);
  }
}
