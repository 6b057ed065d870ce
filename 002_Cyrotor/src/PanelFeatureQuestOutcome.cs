/*
 * Shows a quest's outcome text. Bind reads the description from a target implementing
 * IQuestOutcomeProvider, lays the label out and rearranges the panel; Unbind clears the text
 * before releasing the base binding.
 */
using Cyrotor.Unity.Framework;

public class PanelFeatureQuestOutcome : GuiPanelFeature
{
    public AgePrimitiveLabel OutcomeLabel;

    public PanelFeatureQuestOutcome()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IQuestOutcomeProvider questOutcomeProvider = target as IQuestOutcomeProvider;
        if (questOutcomeProvider == null)
        {
            this.FailAndHide("{0} was expecting {1}. Got {2} instead.", new object[] { base.GetType(), typeof(IQuestOutcomeProvider), target.GetType() });
            return;
        }
        this.OutcomeLabel.Text = questOutcomeProvider.GetOutcomeDescription();
        // Extents are computed before ComputeText, and ArrangeChildren runs last, so the parent is
        // arranged around the label's new size.
        this.OutcomeLabel.AgeTransform.ComputeExtents(0f, 0f);
        this.OutcomeLabel.ComputeText();
        base.AgeTransform.ArrangeChildren(true);
    }

    public override void Unbind()
    {
        this.OutcomeLabel.Text = string.Empty;
        base.Unbind();
    }
}
