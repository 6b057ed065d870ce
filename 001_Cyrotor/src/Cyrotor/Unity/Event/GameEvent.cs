/*
 * Base game event; with the parameterless constructor, Parameters stays null.
 */
namespace Cyrotor.Unity.Event
{
	public class GameEvent
	{
		public GameEvent()
		{
		}

		public GameEvent(params object[] parameters)
		{
			this.Parameters = parameters;
		}


		public object[] Parameters { get; private set; }
	}
}
