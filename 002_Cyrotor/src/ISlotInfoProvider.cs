/// <summary>
/// Describes a slot: module type restrictions, large, symmetry and marker flags, a multiplier and a
/// special cost.
/// </summary>
public interface ISlotInfoProvider
{
  string[] ModuleTypeRestrictions { get; }

  bool IsLarge { get; }

  bool IsSymetrical { get; }

  bool ShowPositionMarker { get; }

  float Multiplier { get; }

  string SpecialCost { get; }
}
