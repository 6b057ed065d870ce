/*
 * Shows one owner's name and its ownership as a whole-number percentage. A nonzero per-turn change
 * is appended through valueFormat, while a change of exactly 0 leaves the plain ownership text.
 */
using Cyrotor.Extensions;

public class PanelFeatureOwnershipLineItem : GuiBehaviour
{
	public void Bind(IOwnershipProvider colony)
	{
		this.EmpireLabel.Text = colony.Owner();
		float ownership = colony.GetOwnership();
		string ownershipText = ownership.ToString(0, true, false);
		float ownershipPerTurn = colony.GetOwnershipPerTurn();
		this.ValueLabel.Text = ((ownershipPerTurn == 0f) ? ownershipText : string.Format(PanelFeatureOwnershipLineItem.valueFormat, ownershipText, ownershipPerTurn.ToString(0, true, true)));
	}

	public AgePrimitiveLabel EmpireLabel;

	public AgePrimitiveLabel ValueLabel;

	private static string valueFormat = "{0} [deltaValue]{1}[blue-gray]/[turn]";
}
