/*
 * Fills one empire entry of the victory screen: a faction icon tinted in the empire's colour, the
 * empire's name and a winner mark, or a disabled "no one" entry when no empire is given.
 */
using Cyrotor;
using UnityEngine;

public class VictoryScreenEmpireToggle : GuiBehaviour
{
	public static readonly StaticString NoOneLocalization = "%VictoryScreenEmpireToggleNoOne";

	public OfflineEmpire Empire { get; private set; }

	public AgePrimitiveImage IconGroup;

	public AgePrimitiveImage Icon;

	public AgeTransform WinnerIcon;

	public AgePrimitiveLabel Label;

	public AgePrimitiveImage NoOneImage;

	public void Bind(OfflineEmpire empire, bool isWinner)
	{
		Gui.AssertNotNull(this.Icon);
		Gui.AssertNotNull(this.Label);
		if (empire != null)
		{
			this.Empire = empire;
			// Empires without a faction get the unknown-faction texture.
			this.Icon.Image = empire.Faction != null ? empire.Faction.GetImage(Gui.ImageSize.MediumInverted) : Gui.GetTexture(GuiEndGameSummary.FactionUnknown, Gui.ImageSize.MediumInverted, null);
			this.Icon.TintColor = empire.Color;
			this.WinnerIcon.Visible = isWinner;
			this.Label.Text = empire.LocalizedName;
			this.IconGroup.Visible = true;
			this.NoOneImage.Visible = false;
			this.AgeTransform.Enable = true;
		}
		else
		{
			// The null case disables the entry and leaves Empire as it was.
			this.Label.Text = Gui.Localize(VictoryScreenEmpireToggle.NoOneLocalization);
			this.IconGroup.Visible = false;
			this.NoOneImage.Visible = true;
			this.AgeTransform.Enable = false;
		}
	}
}
