/*
 * Displays one alliance member's leader and faction, as seen by the player empire, with an
 * alignment chosen by the caller.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AllianceMemberLine : GuiBehaviour
{
	public void Bind(GuiEmpire guiEmpire, AgeTextAnchor textAnchor)
	{
		this.NameLabel.Text = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true);
		this.NameLabel.Alignement = textAnchor;
	}

	public AgePrimitiveLabel NameLabel;
}
