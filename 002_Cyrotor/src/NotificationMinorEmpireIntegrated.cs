/*
 * Reports that a minor empire was integrated. Bind caches the integrated minor empire through the
 * shared initializer, and the description shows its population affinity and home system name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireIntegrated : NotificationMinorEmpireCommon
{
	public NotificationMinorEmpireIntegrated() 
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

		EventMinorEmpireIntegrated eventMinorEmpireIntegrated = gameEvent as EventMinorEmpireIntegrated;
		if (eventMinorEmpireIntegrated == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// Caches the empire, its GUI wrapper and its home system, so GetDescription can use
		// MinorEmpire and HomeSystem without another lookup.
		this.InitializeMinorEmpire(eventMinorEmpireIntegrated.IntegratedMinorEmpire);
		return true;
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
            Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity),
            Gui.Localize(this.HomeSystem.LocalizedName)
		});
	}
}
