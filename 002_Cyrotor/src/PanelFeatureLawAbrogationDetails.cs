/// <summary>
/// Shows how many turns remain before a law can be abrogated, for a target that implements
/// ILawAbrogationDetailsProvider. A target of any other type fails and hides the panel.
/// </summary>
public class PanelFeatureLawAbrogationDetails : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
        ILawAbrogationDetailsProvider lawAbrogationDetailsProvider = target as ILawAbrogationDetailsProvider;
        if (lawAbrogationDetailsProvider == null)
        {
            this.FailAndHide("{0} is expecting ILawAbrogationDetailsProvider. Got {1}", new object[]
            {
                base.GetType(), 
                target.GetType()
            });
            return;
        }
        // The panel appears only when abrogation is possible and the delay is positive, so a delay
        // of 0 hides it. For example, a delay of 3 becomes the number 3 between the variable-color
        // markers, followed by " [turn]".
        base.AgeTransform.Visible = (lawAbrogationDetailsProvider.CanBeAbrogated && lawAbrogationDetailsProvider.AbrogationDelay > 0);
        if (base.AgeTransform.Visible)
        {
            this.RemainingTurnLabel.Text = string.Format("{0} [turn]", Gui.VariableColorString + lawAbrogationDetailsProvider.AbrogationDelay.ToString() + Gui.RevertString);
        }
	}

	public AgeTransform RemainingTurnGroup;

	public AgePrimitiveLabel RemainingTurnLabel;
}
