/*
 * Turns the Destruction and DestructionComplete events into calls on the owning entity, passing an
 * optional delay with Destruction.
 */
using Cyrotor;

public class Alteration_Destruction : Alteration
{
	public Alteration_Destruction()
	{
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.Destruction)
		{
			double delay = 0.0;
			// The delay is used only when it is boxed as a double; otherwise it is 0.
			if (parameters.Length >= 1 && parameters[0] is double)
			{
				delay = (double)parameters[0];
			}
			base.Entity.OnDestruction(delay);
		}
		else if (eventName == AlterationController.Events.DestructionComplete)
		{
			base.Entity.OnDestructionComplete();
			// Stop keeps DestructionComplete from reaching later alterations.
			return Alteration.EventResponse.Stop;
		}
		return Alteration.EventResponse.Pass;
	}
}
