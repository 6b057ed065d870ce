/*
 * Reports the death of a minor empire together with the empire that owned it. Bind initializes
 * both empires from the event. Title and description name the owner's leader, and the description
 * also gives the dead empire's affinity and home system name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireDead : NotificationMinorEmpireWithOwnerCommon
{
    public NotificationMinorEmpireDead()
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

		EventMinorEmpireDead eventMinorEmpireDead = gameEvent as EventMinorEmpireDead;
		if (eventMinorEmpireDead == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// Deaths of empires the player never knew are rejected here, so no notification is bound
		// for them.
		if(!eventMinorEmpireDead.EmpireWasKnown)
		{
			return false;
		}

		// Minor empire first, then owner; both are cached, and their indexes are kept for
		// serialization.
		this.InitializeMinorEmpire(eventMinorEmpireDead.DeadEmpire);
		this.InitializeOwnerEmpire(eventMinorEmpireDead.OwnerEmpire);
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
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity),
            Gui.Localize(this.HomeSystem.LocalizedName),
			this.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
		});
	}
}
