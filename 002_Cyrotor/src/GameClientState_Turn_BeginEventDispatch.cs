/*
 * Entering this state sends an EventBeginTurn carrying the current turn, if an event service is
 * present. It then posts GameClientState_Turn_BeginEventDispatched straight away, without waiting
 * for any Run call.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GameClientState_Turn_BeginEventDispatch : GameClientState
{
	public GameClientState_Turn_BeginEventDispatch(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventBeginTurn(this.GameClient.Game.Turn));
		}

		this.GameClient.PostStateChange(typeof(GameClientState_Turn_BeginEventDispatched));
	}

	#endregion
}
