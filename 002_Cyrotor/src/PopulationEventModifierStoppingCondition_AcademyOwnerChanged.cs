/// <summary>
/// Ends the modifier when the academy passes to any owner other than the context's current empire.
/// Bind fetches the game through the game service and subscribes to the academy's OwnerChanged
/// event. Unbind looks the game up again and unsubscribes only if the service, game and academy
/// still exist, so teardown after the game is gone does not dereference null.
/// </summary>
public class PopulationEventModifierStoppingCondition_AcademyOwnerChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return false;
		}
	}

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		global::Cyrotor.Unity.Game.IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		// Bind asserts the service and game exist instead of checking them as Unbind does.
		Game.Assert(gameService != null && gameService.Game != null);
		((Game)gameService.Game).Academy.OwnerChanged += this.Academy_OwnerChanged;
	}

	public override void Unbind()
	{
		global::Cyrotor.Unity.Game.IGameService gameService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			Academy academy = ((Game)gameService.Game).Academy;
			if (academy != null)
			{
				academy.OwnerChanged -= this.Academy_OwnerChanged;
			}
		}
		base.Unbind();
	}

	private void Academy_OwnerChanged(object sender, AcademyOwnerChangedEventArgs e)
	{
		if (e.NewOwner != this.context.CurrentEmpire)
		{
			base.RequestModifierEnd();
		}
	}
}
