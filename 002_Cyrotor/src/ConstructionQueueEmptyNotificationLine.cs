/*
 * Shows the localized name of a bound colonized star system, hides itself when unbound, and
 * forwards a select click to the client object together with that system.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class ConstructionQueueEmptyNotificationLine : GuiBehaviour
{
	public AgeTransform TitleGroup;
	public AgePrimitiveLabel SystemName;

	private ColonizedStarSystem colonizedStarSystem;
	private GameObject Client { get; set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem, GameObject client)
	{
		this.colonizedStarSystem = colonizedStarSystem;
		this.Client = client;
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.colonizedStarSystem = null;
		this.Client = null;
		this.AgeTransform.Visible = false;
	}

	public void RefreshContent()
	{
		// RefreshContent before Bind, or after Unbind, leaves the line hidden.
		if (this.colonizedStarSystem == null)
		{
			AgeTransform.Visible = false;
			return;
		}
		this.SystemName.Text = this.colonizedStarSystem.LocalizedName;
		// The group is first resized to its last visible child and then centred, so centring uses
		// the width of the new name.
		this.TitleGroup.FitToLastVisibleChildHorizontally();
		this.TitleGroup.CenterOnParentHorizontally();
	}

	private void OnSelectSystemCb()
	{
		// Relies on Bind having set Client.
		this.Client.SendMessage("OnSelectSystemCb", this.colonizedStarSystem);
	}

}
