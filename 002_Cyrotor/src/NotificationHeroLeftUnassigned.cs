/*
 * Reports a hero left without an assignment and dismisses itself once the hero is assigned. Load
 * subscribes to the hero's OnAssigned event and Unload removes that subscription. The handler
 * dismisses the notification through the notification service only when the hero reports being
 * assigned.
 */
using Cyrotor;
using System;

public class NotificationHeroLeftUnassigned : NotificationHeroUpdate
{
	public NotificationHeroLeftUnassigned()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<HeroUpdateNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		this.GuiHero.Hero.OnAssigned += new EventHandler(this.Hero_OnAssigned);
		return true;
	}

	public override void Unload()
	{
		this.GuiHero.Hero.OnAssigned -= new EventHandler(this.Hero_OnAssigned);
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiHero.Title
		});
	}

	private void Hero_OnAssigned(object sender, EventArgs e)
	{
		if (this.GuiHero.IsAssigned)
		{
			Gui.GuiNotificationService.DismissGuiNotification(this, false);
		}
	}
}
