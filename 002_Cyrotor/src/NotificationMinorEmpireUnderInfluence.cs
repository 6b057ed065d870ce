/*
 * Reports that a minor empire came under another empire's influence. Bind caches the minor empire,
 * and the influencing empire as its owner. The texts combine the minor empire's affinity and home
 * system with the owner's leader name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireUnderInfluence : NotificationMinorEmpireWithOwnerCommon
{
	public NotificationMinorEmpireUnderInfluence() 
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

		EventMinorEmpireUnderInfluence eventMinorEmpireUnderInfluence = gameEvent as EventMinorEmpireUnderInfluence;
		if (eventMinorEmpireUnderInfluence == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		this.InitializeMinorEmpire(eventMinorEmpireUnderInfluence.MinorEmpire);
		// The event's empire is cast to MajorEmpire; if it is not one, the cast yields null and
		// the owner initializer's non-null assertion is hit.
		this.InitializeOwnerEmpire(eventMinorEmpireUnderInfluence.Empire as MajorEmpire);
		return true;
	}

	public override string GetTitle()
	{
		// GuiOwnerEmpire is built lazily from OwnerEmpire on first use.
		return Gui.Localize(base.GetTitle(), new object[] {this.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity),
            Gui.Localize(this.HomeSystem.LocalizedName),
			this.GuiOwnerEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"),
		});
	}
}
