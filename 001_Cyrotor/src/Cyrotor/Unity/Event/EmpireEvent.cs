/*
 * A game event tied to an empire. The params constructor makes that empire its own instigator, and
 * the other constructor takes a separate instigator.
 */
namespace Cyrotor.Unity.Event
{
	using Cyrotor.Unity.Game;

	public class EmpireEvent : GameEvent, IEmpireEvent
	{
		public EmpireEvent(Empire empire, params object[] parameters)
			: base(parameters)
		{
			this.Empire = empire;
			this.Instigator = empire;
		}

		public EmpireEvent(Empire empire, Empire instigator, object[] parameters)
			: base(parameters)
		{
			this.Empire = empire;
			this.Instigator = instigator;
		}

		public Empire Empire { get; private set; }

		public Empire Instigator { get; private set; }
	}
}
