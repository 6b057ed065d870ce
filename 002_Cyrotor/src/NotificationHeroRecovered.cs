/*
 * Describes a hero's recovery, filling in only the hero's title.
 */
using Cyrotor;

public class NotificationHeroRecovered : NotificationHeroUpdate
{
	public NotificationHeroRecovered()
	{
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), new object[]
		{
			this.GuiHero.Title
		});
	}
}
