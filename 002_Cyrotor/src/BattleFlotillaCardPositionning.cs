/// <summary>
/// Flotilla card positioning with no behavior beyond its base class.
/// </summary>
public class BattleFlotillaCardPositionning : BattleEntityCardPositionning
{
}
