/*
 * Time-bubble expiry notice kept only when the registered instigator is the player's own empire;
 * the title and description each take the node name.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationTimeBubbleExpired : NotificationOnGameNode
{
	private NotificationComponentEmpire instigator;

	public override void RegisterComponents()
	{
		this.instigator = base.RegisterComponent<NotificationComponentEmpire>();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// The match is by empire index against the player's GUI empire.
		if (this.instigator.GuiEmpire.Index != Gui.PlayerGuiEmpire.Index)
		{
			return false;
		}
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetRawTitle(), new object[]
		{
			base.GameNode.LocalizedName
		});
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetRawDescription(), new object[]
		{
			base.GameNode.LocalizedName
		});
	}
}
