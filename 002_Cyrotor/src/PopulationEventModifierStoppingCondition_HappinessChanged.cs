/// <summary>
/// Ends the modifier as soon as the context entity reports any happiness status change; the event
/// payload is not inspected. Bind subscribes only when the context is an IHappinessProvider.
/// Otherwise it logs an error and stays unsubscribed. Unbind detaches only if the same cast
/// succeeds.
/// </summary>
public class PopulationEventModifierStoppingCondition_HappinessChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return true;
		}
	}

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		IHappinessProvider happinessProvider = this.context.Context as IHappinessProvider;
		if (happinessProvider == null)
		{
			Game.LogError("Context {0} is not a IHappinessProvider", new object[]
			{
				this.context.Context
			});
			// Unlike sibling conditions, no Unbind call is made here, so the modifier and context
			// fields stay set.
			return;
		}
		happinessProvider.OnHappinessStatusChanged += this.IHappinessProvider_OnHappinessStatusChanged;
	}

	public override void Unbind()
	{
		IHappinessProvider happinessProvider = this.context.Context as IHappinessProvider;
		if (happinessProvider != null)
		{
			happinessProvider.OnHappinessStatusChanged -= this.IHappinessProvider_OnHappinessStatusChanged;
		}
		base.Unbind();
	}

	private void IHappinessProvider_OnHappinessStatusChanged(object sender, HappinessStatusChangedEventArgs e)
	{
		base.RequestModifierEnd();
	}
}
