/*
 * Keeps AI term feedback collections per pair of empires for the current game and exposes them as
 * services. BindServices must run first: it binds the game service, subscribes to game changes,
 * then registers this repository. A game creation allocates the empire table and any other game
 * change discards it. Process fills the table lazily from orders, and TryGetAITermFeedbacks reads
 * it back.
 */
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;

public class AITermFeedbackRepository : Manager, IAITermFeedbackRepository, IAITermFeedbackRepositoryControl, IService
{
	/// <summary>
	/// Indexed [MyEmpireIndex][OtherEmpireIndex]. The outer array is sized to the empire count when
	/// a game is created, and each row is created on its first order.
	/// </summary>
	private AITermFeedbackCollection[][] termFeedbacksPerEmpire;

	private IGameService gameService;

	public event EventHandler AITermFeedbackCollectionAdded;

	public AITermFeedbackRepository() { }

	public override IEnumerator BindServices()
	{
		// The game service must be bound before its GameChange event can be subscribed.
		yield return base.BindService<IGameService>((IGameService service) => { this.gameService = service; });
		this.gameService.GameChange += this.GameService_GameChange;
		Services.AddService<IAITermFeedbackRepository>(this);
		Services.AddService<IAITermFeedbackRepositoryControl>(this);
	}

	/// <summary>
	/// The outer index is the receiving empire and the inner is the proposing one. Example:
	/// TryGetAITermFeedbacks(2, 0, out f) reads [0][2], the collection an order with MyEmpireIndex
	/// 0 and OtherEmpireIndex 2 created. Returns false when the row or the cell is still null.
	/// </summary>
	public bool TryGetAITermFeedbacks(int empireWhichPurpose, int empireWhichRecieve, out AITermFeedbackCollection feedbacks)
	{
		feedbacks = null;
		if (empireWhichRecieve >= 0 && empireWhichRecieve < this.termFeedbacksPerEmpire.Length && this.termFeedbacksPerEmpire[empireWhichRecieve] != null)
			feedbacks = this.termFeedbacksPerEmpire[empireWhichRecieve][empireWhichPurpose];

		return feedbacks != null;
	}

	public void Process(OrderUpdateAIDiplomacyTermFeedback order)
	{
		// Rows start null after game creation; a row is allocated with one slot per empire the
		// first time that empire sends feedback.
		AITermFeedbackCollection[] collection = this.termFeedbacksPerEmpire[order.MyEmpireIndex];
		if (collection == null)
		{
			collection = new AITermFeedbackCollection[this.termFeedbacksPerEmpire.Length];
			this.termFeedbacksPerEmpire[order.MyEmpireIndex] = collection;
		}

		// AITermFeedbackCollectionAdded fires only for the first order between a pair; later
		// orders only raise the collection's own Changed.
		bool isNew = false;
		AITermFeedbackCollection feedback = collection[order.OtherEmpireIndex];
		if (feedback == null)
		{
			feedback = new AITermFeedbackCollection();
			feedback.MyEmpireIndex = order.MyEmpireIndex;
			feedback.OtherEmpireIndex = order.OtherEmpireIndex;
			collection[order.OtherEmpireIndex] = feedback;
			isNew = true;
		}

		feedback.Process(order);

		if (isNew && this.AITermFeedbackCollectionAdded != null)
			this.AITermFeedbackCollectionAdded(this, EventArgs.Empty);
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		// Create allocates an empty row table sized to the game's empire count; every other action
		// clears all stored feedback.
		if (e.Action == GameChangeAction.Create)
		{
			Game game = e.Game as Game;
			this.termFeedbacksPerEmpire = new AITermFeedbackCollection[game.EmpiresCount][];
		}
		else
			this.termFeedbacksPerEmpire = null;
	}
}
