/*
 * Writes an empire's leader name into one label and tints the label with the empire's colour when
 * it is bound as an IEmpireItem.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class EmpireLabel : GuiBehaviour, IEmpireItem
{
	#region Fields
	public AgePrimitiveLabel Label;
	#endregion

	#region IEmpireItem Members
	public void BindEmpire(GuiEmpire empire)
	{
		Label.Text = empire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
		this.Label.TintColor = empire.Color;
	}
	#endregion
}
