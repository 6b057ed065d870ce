/*
 * Describes a hero injury, filling in the hero's title and the turns left until recovery.
 */
using Cyrotor;

public class NotificationHeroInjured : NotificationHeroUpdate
{
	public NotificationHeroInjured()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiHero.Title,
			this.GuiHero.HeroRecoveryTurns
		});
	}
}
