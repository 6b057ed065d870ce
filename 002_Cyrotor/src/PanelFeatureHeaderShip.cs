/// <summary>
/// Extends the header with a mercenary marker: after the base bind, it shows only for ship-info
/// targets flagged as mercenary.
/// </summary>
public class PanelFeatureHeaderShip : PanelFeatureHeader
{
  public AgeTransform MercenaryGroup;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
    this.MercenaryGroup.Visible = shipInfoProvider != null && shipInfoProvider.IsMercenary;
  }
}
