/*
 * Reports that a minor empire got a new suzerain. Bind filters the event down to real changes to a
 * major empire, then caches the minor empire and the new owner. The new owner's leader name
 * appears in both the title and the description.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireSuzerainChanged : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireSuzerainChanged() 
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
    }

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventSuzerainChanged eventSuzerainChanged = gameEvent as EventSuzerainChanged;
		if (eventSuzerainChanged == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// A missing owner, or one that is not a major empire, produces no notification.
		if (eventSuzerainChanged.NewOwner == null 
		 || !(eventSuzerainChanged.NewOwner is MajorEmpire))
		{
			return false;
		}

		// When the previous and new owner share an index, the suzerain has not really changed, so
		// binding fails; a null previous owner counts as a change.
		if (eventSuzerainChanged.PreviousOwner != null
			&& eventSuzerainChanged.PreviousOwner.Index == eventSuzerainChanged.NewOwner.Index)
			return false;

		// The new owner is cast to MajorEmpire, and the earlier check ensures that cast succeeds.
		this.InitializeMinorEmpire(eventSuzerainChanged.MinorEmpire);
		this.InitializeOwnerEmpire(eventSuzerainChanged.NewOwner as MajorEmpire);
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[] {this.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")});
    }

	public override string GetDescription()
	{
        return Gui.Localize(base.GetDescription(), new object[] 
		{
			this.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"),
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity),
			Gui.Localize(this.HomeSystem.LocalizedName),
		});
	}
}
