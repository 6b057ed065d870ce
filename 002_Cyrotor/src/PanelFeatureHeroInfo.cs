/*
 * Binds a GuiHero target into a detailed hero card and refreshes it. Any other target fails and
 * hides the panel.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHeroInfo : GuiPanelFeature
{
  public HeroDetailedCard Card;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      GuiHero guiHero = this.target as GuiHero;
      if (guiHero == null)
      {
        this.FailAndHide("Target '{0}' is not a GuiHero.", this.target);
      }
      else
      {
        // Refresh runs right after Bind so the card shows the new hero's data.
        this.Card.Bind(guiHero, false, false);
        this.Card.Refresh();
      }
    }
  }

  /// <summary>
  /// The card is unbound before the base failure so it does not keep showing an earlier hero.
  /// </summary>
  protected override void FailAndHide(string format, params object[] args)
  {
    this.Card.Unbind();
    base.FailAndHide(format, args);
  }
}
