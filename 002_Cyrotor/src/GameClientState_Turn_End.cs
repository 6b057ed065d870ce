/*
 * Ends a client turn through a coroutine that Run steps once per call, then posts
 * GameClientState_Turn_Ended. The coroutine sends EventEndTurn and runs the war and pressure
 * updates. It refreshes each empire and runs its resource-collection passes, updates influence,
 * and then runs each empire's turn-end passes. Next come the pressure, visibility, trading,
 * minigame and contextual diplomacy end-turn hooks, followed by the turn counters on major
 * empires. It finishes by sending EventPostEndTurn and taking a snapshot. If the coroutine throws,
 * the handler logs the error and jumps to GameClientState_Turn_Ended.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Turn_End : GameClientState
{
	#region Fields

	private Cyrotor.Coroutine coroutine;

	#endregion

	public GameClientState_Turn_End(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.coroutine = UnityCoroutine.StartCoroutine(this.RunAsync(), this.Coroutine_Exception);

		this.AddMouseCursorKey("Turn_End");
	}

	public override void End(bool abort)
	{
		base.End(abort);

		this.RemoveMouseCursorKey("Turn_End");
	}

	public override void Run()
	{
		base.Run();

		this.coroutine.Run();

		if (this.coroutine.IsFinished)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_Ended));
		}
	}

	#endregion

	private IEnumerator RunAsync()
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);

		eventService.Notify(new EventEndTurn(this.GameClient.Game.Turn));

		// The direct cast throws if the war repository service does not implement
		// IDiplomaticWarRepositoryControl.
		IDiplomaticWarRepositoryControl warRepositoryControl = (IDiplomaticWarRepositoryControl)Services.GetService<IDiplomaticWarRepositoryService>();
		Game.AssertNotNull(warRepositoryControl);
		warRepositoryControl.OnClientEndTurn();

		IDiplomaticPressureService diplomaticPressureService = Services.GetService<IDiplomaticPressureService>();
		Game.AssertNotNull(diplomaticPressureService);
		diplomaticPressureService.RefreshSystemsValues();

		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			// Here each empire is refreshed before its passes, the reverse of the order used at
			// turn begin.
			empire.Refresh(false);
			yield return empire.DoPasses("GameClientState_Turn_ResourcesCollection");
			++empireIndex;
		}

		// Influence is updated after every empire's resources are collected and before any
		// turn-end pass runs.
		IInfluenceService influenceService = Services.GetService<IInfluenceService>();
		Game.AssertNotNull(influenceService);
		influenceService.UpdateInfluence();

		empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			yield return empire.DoPasses("GameClientState_Turn_End");
			++empireIndex;
		}

		diplomaticPressureService.ClientEndTurn();

		INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
		Game.AssertNotNull(nodesVisibilityManagementService);
		nodesVisibilityManagementService.RefreshGameNodesVisibility();

		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.ClientEndTurn();

		IMinigamesManagementService minigamesManager = Services.GetService<IMinigamesManagementService>();
		Game.AssertNotNull(minigamesManager);
		minigamesManager.ClientEndTurn();

		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.ClientEndTurn();

		// Turn has not been incremented yet, because GameClientState_Turn_Ended does that next. On
		// turn 4, Lifetime becomes 5 and CurrentTurn becomes 6.
		int turnsLived = this.GameClient.Game.Turn + 1;
		int turnsDisplayed = this.GameClient.Game.Turn + 2;
		foreach (MajorEmpire empire in this.GameClient.Game.EnumerableMajorEmpires)
		{
			empire.SimulationObject.SetPropertyBaseValue(SimulationProperties.Empire.CurrentTurn, turnsDisplayed);
			// CurrentTurn is set for every major empire, but Lifetime stops increasing once an
			// empire has been eliminated.
			if (empire.HasBeenEliminated)
			{
				continue;
			}

			empire.SimulationObject.SetPropertyBaseValue(SimulationProperties.Empire.Lifetime, turnsLived);
		}

		eventService.Notify(new EventPostEndTurn(this.GameClient.Game.Turn));

		// The snapshot is taken last, after the post-end-turn event has been sent.
		this.GameClient.TakeSnapshot();
	}

	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state.", this.GetType());
		Game.LogException(e.Exception);
		this.GameClient.PostStateChange(typeof(GameClientState_Turn_Ended));
	}
}
