/// <summary>
/// Shows the forced-law description when the bound ILawForcedProvider reports IsForced, and hides
/// the panel otherwise; a target of another type fails and hides it.
/// </summary>
public class PanelFeatureLawForced : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ILawForcedProvider lawForcedProvider = target as ILawForcedProvider;
		if (lawForcedProvider == null)
		{
			this.FailAndHide("PanelFeatureLawForced expects target ILawForcedProvider. Got {0}", new object[]
			{
				target.GetType()
			});
			return;
		}
		if (!lawForcedProvider.IsForced)
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			// The text comes from the forced-law subcategory description rather than from the
			// target, so every forced law gets the same wording; the panel then shrinks to its
			// last visible child.
			this.DescriptionLabel.Text = Gui.GetDescription(LawCard.SubCategoryForcedLaw);
			base.AgeTransform.FitToLastVisibleChildVertically();
		}
	}

	public AgePrimitiveLabel DescriptionLabel;
}
