/// <summary>
/// Shows a minor empire's faction card as seen from the player's empire, with the panel's content
/// string as its description. A null target or one that is not a MinorEmpire fails and hides the
/// panel.
/// </summary>
public class PanelFeatureMinorFaction : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		MinorEmpire minorEmpire = this.target as MinorEmpire;
		if (minorEmpire == null)
		{
			this.FailAndHide("Target '{0}' is not a MinorEmpire.", new object[]
			{
				this.target
			});
			return;
		}
		// The player's empire goes through an as-cast, so the card receives null when the player
		// is not a MajorEmpire.
		this.MinorFactionCard.Refresh(Gui.PlayerEmpire as MajorEmpire, minorEmpire, Gui.ImageSize.Large);
		this.DescriptionLabel.Text = content;
		base.AgeTransform.ArrangeChildren(false);
	}

	public MinorFactionCard MinorFactionCard;

	public AgePrimitiveLabel DescriptionLabel;
}
