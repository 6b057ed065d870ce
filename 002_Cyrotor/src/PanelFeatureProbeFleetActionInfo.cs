/*
 * Shows a fleet's probe stock against its maximum and the number of turns until the next probe.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureProbeFleetActionInfo : GuiPanelFeature
{
  public AgePrimitiveLabel ProbeStock;
  public AgePrimitiveLabel NextProbeCooldown;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IProbeFleetActionInfoProvider actionInfoProvider = this.target as IProbeFleetActionInfoProvider;
      if (actionInfoProvider == null)
      {
        // A null target fails and hides the panel, but a wrong target type only logs an error and
        // leaves the panel neither hidden nor updated.
        Gui.LogError(this.GetType().ToString() + ": Target '{0}' is not a IProbeFleetActionInfoProvider.", new object[1] { this.target });
      }
      else
      {
        this.ProbeStock.Text = string.Format(Gui.Localize("%ExecutionStockFormat"), actionInfoProvider.ProbeStock, actionInfoProvider.MaxProbeStock);
        // A count above 0 is shown as a number, e.g. 3 shows "3", but 1000 or more shows
        // "[infinite]"; 0 or fewer uses the no-cooldown format.
        if (actionInfoProvider.TurnsBeforeNextProbe > 0)
          this.NextProbeCooldown.Text = string.Format(Gui.Localize("%ProbeCooldownFormat"), actionInfoProvider.TurnsBeforeNextProbe < 1000 ? actionInfoProvider.TurnsBeforeNextProbe.ToString() : "[infinite]");
        else
          this.NextProbeCooldown.Text = string.Format(Gui.Localize("%ProbeNoCooldownFormat"));
      }
    }
  }
}
