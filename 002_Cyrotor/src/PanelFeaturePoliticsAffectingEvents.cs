/*
 * Shows the text of events that affect politics. The panel is hidden when the provider returns
 * null or empty text.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePoliticsAffectingEvents : GuiPanelFeature
{
  public AgePrimitiveLabel ModifiersLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPoliticsAffectingEventsProvider eventsProvider = this.target as IPoliticsAffectingEventsProvider;
      if (eventsProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPoliticsScoreModifiersProvider.", new object[1] { this.target });
      }
      else
      {
        // The property is read once for this check and again for the label text.
        if (string.IsNullOrEmpty(eventsProvider.PoliticsAffectingEvents))
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.ModifiersLabel.Text = eventsProvider.PoliticsAffectingEvents;
          // The height is the label's top margin, height and bottom margin, e.g. 4 + 30 + 4 = 38,
          // and is then raised to minimumHeight if it is smaller.
          this.AgeTransform.Height = this.ModifiersLabel.AgeTransform.PixelMarginTop + this.ModifiersLabel.AgeTransform.Height + this.ModifiersLabel.AgeTransform.PixelMarginBottom;
          this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, this.minimumHeight);
        }
      }
    }
  }
}
