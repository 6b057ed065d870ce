/*
 * Describes a hero level-up, filling in the hero's title and new level.
 */
using Cyrotor;

public class NotificationHeroLevelup : NotificationHeroUpdate
{
	public NotificationHeroLevelup()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiHero.Title,
			this.GuiHero.Level
		});
	}
}
