/*
 * Shows a hero's ship: its large image and its title. The title group's height follows the text,
 * with a minimum of 26 times the upscale factor. A null target or a target without a hero ship
 * fails and hides the panel.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHeroShip : GuiPanelFeature
{
  public AgePrimitiveImage ShipImage;
  public AgeTransform ShipTitleGroup;
  public AgePrimitiveLabel ShipTitle;
  private const float MinTitleGroupHeight = 26f;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IHeroShipProvider heroShipProvider = this.target as IHeroShipProvider;
      if (heroShipProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IHeroShipProvider.", this.target);
      }
      else
      {
        this.ShipImage.Image = heroShipProvider.GetShipImage((string) Gui.ImageSize.Large);
        // The title is detached and sized to its text, then clamped to the minimum; the group
        // takes its height, and the label is then fixed and reattached. For example, at upscale
        // 1.5, short text is raised to 39.
        this.ShipTitle.AgeTransform.AttachBottom = false;
        this.ShipTitle.AdjustHeightToContent = true;
        this.ShipTitle.Text = heroShipProvider.ShipTitle;
        if ((double) this.ShipTitle.AgeTransform.Height < 26.0 * (double) AgeUtils.CurrentUpscaleFactor())
          this.ShipTitle.AgeTransform.Height = 26f * AgeUtils.CurrentUpscaleFactor();
        this.ShipTitleGroup.Height = this.ShipTitle.AgeTransform.Height;
        this.ShipTitle.AdjustHeightToContent = false;
        this.ShipTitle.AgeTransform.AttachBottom = true;
      }
    }
  }
}
