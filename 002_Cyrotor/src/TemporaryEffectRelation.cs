/*
 * Temporary effect tied to one major empire by index. Its context is the owning empire's minor
 * relation simulation wrapper for that major empire. The index is saved as an attribute, and on
 * load it is used to choose the context again before the base class recomputes the targets.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using System;
using System.Linq;

public class TemporaryEffectRelation : TemporaryEffect
{
  private int majorEmpireIndex;

  public TemporaryEffectRelation(TemporaryEffectDefinition definition, SimulationObjectWrapper context, float durationMultiplier, int majorEmpireIndex)
    : base(definition, context, durationMultiplier)
  {
    this.majorEmpireIndex = majorEmpireIndex;
  }

  public TemporaryEffectRelation()
  {
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
    this.majorEmpireIndex = serializer.SerializeAttribute<int>("MajorEmpireIndex", this.majorEmpireIndex);
  }

  /// <summary>
  /// Returns false, so the caller drops the effect, when the owner is a minor empire under
  /// Integration ownership, when the base load fails, or when no targets result. Context is set
  /// before the base call, so the base keeps it instead of using the saved GUID.
  /// </summary>
  public override bool OnLoadGame(Game game, Empire empire)
  {
    MinorEmpire minorEmpire = empire as MinorEmpire;
    if (minorEmpire != null && minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
      return false;
    MajorEmpire majorEmpire = game.Empires[this.majorEmpireIndex] as MajorEmpire;
    DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
    this.Context = departmentOfForeignAffairs.GetMinorRelationSimulationWrapper(majorEmpire);
    if (!base.OnLoadGame(game, empire))
      return false;
    if (this.Targets == null || this.Targets.Length == 0)
    {
      Diagnostics.LogError("Empire #{0} failed to load TemporaryEffectRelation '{1}'", empire.Index, this.Definition.Name);
      return false;
    }
    return true;
  }
}
