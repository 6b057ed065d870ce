/*
 * Extends the simple description notification for meeting a minor empire with a faction card and a
 * negotiation button. The button opens the minor faction diplomacy window for that empire and its
 * home system.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class MinorEmpireMetNotificationWindow : SimpleDescriptionNotificationWindow
{
	public MinorFactionCard MinorFactionCard;

	public AgeTransform NegotiationButton;

	public NotificationMinorEmpireMet NotificationMinorEmpireMet
	{
		get
		{
			return this.GuiNotification as NotificationMinorEmpireMet;
		}
	}

	protected GuiFaction GuiFaction
	{
		get;
		set;
	}

	protected MinorEmpire MinorEmpire
	{
		get
		{
			return this.NotificationMinorEmpireMet.MinorEmpire;
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.MinorFactionCard.Refresh(Gui.PlayerEmpire as MajorEmpire, this.MinorEmpire, (string)Gui.ImageSize.Mood);
		// Lifts the card above the description group by adding the group's height and bottom
		// margin; for example, 120 plus 10 gives 130.
		this.MinorFactionCard.AgeTransform.PixelMarginBottom = this.DescriptionGroup.Height + this.DescriptionGroup.PixelMarginBottom;
		// The negotiation button is hidden when the minor empire's ownership type is Integration.
		this.NegotiationButton.Visible = (this.MinorEmpire.OwnershipType != MinorEmpireOwnershipType.Integration);
	}

	private void OnOpenMinorFactionWindowCb(GameObject obj = null)
	{
		MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
		window.Bind(this.MinorEmpire, this.NotificationMinorEmpireMet.HomeSystem);
        Gui.GuiService.ShowWindow(window, false);
	}
}
