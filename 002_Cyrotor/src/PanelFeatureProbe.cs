/*
 * Shows a probe's details. The probe's owner sees remaining lifetime, vision radius and speed; any
 * other empire sees only the opponent text. Bind switches between the two groups by comparing the
 * player's empire with the probe's empire, then arranges the panel.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class PanelFeatureProbe : GuiPanelFeature
{
  public AgeTransform OpponentProbeGroup;
  public AgePrimitiveLabel OpponentProbeLabel;
  public AgeTransform OwnedProbeGroup;
  public AgePrimitiveLabel RemainingLifetimeLabel;
  public AgePrimitiveLabel SpeedLabel;
  public AgePrimitiveLabel VisionRadiusLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      GuiProbe guiProbe = this.target as GuiProbe;
      if (guiProbe == null)
      {
        FailAndHide("Target '{0}' is not a GuiProbe.", new object[1] { this.target });
      }
      else
      {
        if (Gui.PlayerEmpire == guiProbe.Probe.Empire)
        {
          this.OwnedProbeGroup.Visible = true;
          this.OpponentProbeGroup.Visible = false;
          // The lifetime count is followed by the "[turnColored]" markup.
          this.RemainingLifetimeLabel.Text = guiProbe.RemainingLifetime.ToString() + "[turnColored]";
          this.VisionRadiusLabel.Text = FloatExtensions.ToString(guiProbe.VisionRadius, 0, false, false);
          this.SpeedLabel.Text = FloatExtensions.ToString(guiProbe.Speed, 0, false, false);
        }
        else
        {
          this.OwnedProbeGroup.Visible = false;
          this.OpponentProbeGroup.Visible = true;
          // The opponent label computes its own text, and the group is fitted to it before the
          // panel is arranged.
          this.OpponentProbeLabel.ComputeText();
          this.OpponentProbeGroup.FitToLastVisibleChildVertically();
        }
        this.AgeTransform.ArrangeChildren(false);
      }
    }
  }
}
