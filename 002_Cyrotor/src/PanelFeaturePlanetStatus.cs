/*
 * Shows a planet's status text in a panel. The localized description is picked from the provider's
 * flags, and the panel grows to fit it, never below minimumHeight.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePlanetStatus : GuiPanelFeature
{
  public AgePrimitiveLabel Status;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPlanetStatusProvider planetStatusProvider = this.target as IPlanetStatusProvider;
      if (planetStatusProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPlanetStatusProvider.", new object[1] { this.target });
      }
      else
      {
        this.Status.AgeTransform.ComputeExtents(0.0f, 0.0f);
        // The key is built from the status value, so a status named Foo looks up
        // "%PlanetStatusFooDescription"; a planet in a pirate lair system gets a fixed text
        // instead.
        if (!planetStatusProvider.PlanetIsInPirateLairSystem)
          this.Status.Text = Gui.Localize("%PlanetStatus" + planetStatusProvider.PlanetStatus.ToString() + "Description");
        else
          this.Status.Text = Gui.Localize("%PlanetUncolonizableInPirateLairSystemDescription");
        if (planetStatusProvider.PlanetIsUnique)
        {
          AgePrimitiveLabel status = this.Status;
          // A unique planet gets a second line appended after the status text.
          status.Text = status.Text + "\n" + Gui.Localize("%PlanetStatusUniquePlanetDescription");
        }
        this.AgeTransform.FitToLastVisibleChildVertically();
        this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, this.minimumHeight);
      }
    }
  }
}
