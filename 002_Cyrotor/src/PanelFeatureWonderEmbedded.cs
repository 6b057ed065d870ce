/*
 * Embeds a wonder sub-panel when the target exposes a wonder and hides itself when it doesn't.
 * Sub-panel parameters are cleared on every bind, so at most one entry is queued, built from the
 * "WonderEmbedded" tooltip description with the player empire as context.
 */
using Cyrotor.Unity.Framework;

public class PanelFeatureWonderEmbedded : GuiPanelFeatureContainer
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        this.subPanelFeaturesParams.Clear();

        var wonderProvider = target as IWonderProvider;
        if (wonderProvider == null)
        {
            this.FailAndHide("PanelFeatureDeed expects IDeedProvider as target. Got {0}", (target != null) ? target.GetType() : null);
            return;
        }

        base.AgeTransform.Visible = wonderProvider.Wonder != null;
        if (base.AgeTransform.Visible)
        {
            this.subPanelFeaturesParams.Add(new SubPanelFeatureInfo(tooltipDescriptionsDatabase.GetValue("WonderEmbedded"), wonderProvider.Wonder.Name, wonderProvider.Wonder, Gui.PlayerEmpire));
        }
    }
}
