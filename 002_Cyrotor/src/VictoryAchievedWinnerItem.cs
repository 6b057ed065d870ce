/*
 * Shows a winning empire's name next to the localized title of its victory.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class VictoryAchievedWinnerItem : GuiBehaviour
{
	public void Refresh(string localizedEmpire, StaticString victory)
	{
		this.EmpireLabel.Text = localizedEmpire;
		this.VictoryLabel.Text = Gui.Localize(Gui.GetTitle(victory));
	}

	public AgePrimitiveLabel EmpireLabel;

	public AgePrimitiveLabel VictoryLabel;
}
