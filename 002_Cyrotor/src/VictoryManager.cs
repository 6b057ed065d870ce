/*
 * Decides each turn which major empires or alliances have met a victory condition, and keeps their
 * scores, ranks and alerts up to date. Victory condition definitions come from a database. At
 * load, lobby settings narrow them to an enabled set, and a discarded list that is saved with the
 * game narrows them further. Empires are grouped into contenders: one per alliance when alliance
 * victory is allowed, and one per remaining empire. Contenders are cached per condition name and
 * rebuilt when alliances change. A shared interpreter context is refreshed with game-wide values
 * and then rebound per contender before evaluators run. The server side posts achieve-victory
 * orders, and the client side ranks contenders and notifies imminent victories.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Implementation of the victory management.
/// </summary>
public class VictoryManager : GameAncillary, IVictoryManagementService, Cyrotor.Unity.Framework.IService
{
	#region Public Constants
	public static readonly StaticString ConstructibleSubCategoryVictoryWonder = 
		new StaticString("SubCategoryVictoryWonder");
	#endregion

	#region
	/// <summary>
	/// Name of the default victory condition when there's no other more prevalent victory condition raised.
	/// </summary>
	private static readonly StaticString DefaultVictoryName = new StaticString("VictoryMilitary");
	private static readonly StaticString AllowAllianceVictoryLobbyDataName = new StaticString("allowalliancevictory");
	private static readonly StaticString LobbyDataFilterKey = new StaticString("Gameplay/Victory/LobbyDataFilter");
	private static readonly StaticString DefaultClass = new StaticString("ClassVictoryManager");
	#endregion
	#region Private Variables
	private SimulationObject simulationObject;
	private VictoryConditionDefinition achievedVictory;
	/// <summary>
	/// Held as a weak reference and tested with IsAlive before use. LoadGame and Releasing
	/// subscribe to and unsubscribe from its alliances only when alliance victory is allowed.
	/// </summary>
	private Cyrotor.WeakReference<IAllianceRepositoryService> allianceRepositoryService;
	private Cyrotor.WeakReference<ISessionService> sessionService;
	/// <summary>
	/// Set to this in Ignite so the alliance handlers can call the explicit interface methods,
	/// which cannot be called on this without going through the interface type.
	/// </summary>
	private IVictoryManagementService victoryManagementService;
	/// <summary>
	/// Contender lists keyed by condition name, filled lazily by RetrieveVictoryContenderList and
	/// emptied by RefreshVictoryContenders. Callers get the cached list itself, so sorting it in
	/// ClientRefreshEmpireRanks reorders the cache.
	/// </summary>
	private Dictionary<StaticString, List<VictoryContender>> cachedContendersByVictoryType = new Dictionary<StaticString, List<VictoryContender>>();
	#endregion

	#region Inner Types
	/// <summary>
	/// Groups the major empires competing together for one condition: a whole alliance, or a single
	/// empire. Members share the same score and alert data, because the refresh and alert code copy
	/// values to every member. That is why several methods read only the first empire as the
	/// representative.
	/// </summary>
	private struct VictoryContender
	{
		public MajorEmpire[] Empires;
		public VictoryConditionDefinition Definition;
		public GameEntityGUID AllianceGUID;

		/// <summary>
		/// Alliance contenders are judged by the definition's alliance evaluator and lone empires
		/// by its solo evaluator.
		/// </summary>
		public VictoryConditionEvaluatorDefinition GetEvaluatorDefinition()
		{
			if (IsAllianceContender())
				return Definition.AllianceEvaluator;
			else
				return Definition.SoloEvaluator;
		}


		/// <summary>
		/// Contenders built for lone empires carry GameEntityGUID.Zero in
		/// BuildVictoryContenderList, while alliance contenders carry the alliance's GUID.
		/// </summary>
		public bool IsAllianceContender()
		{
			return AllianceGUID.IsValid;
		}


		/// <summary>
		/// True only when every member is eliminated, so an alliance stays in play while any member
		/// survives. An empty member array also yields true.
		/// </summary>
		public bool HasBeenEliminated()
		{
			for (int i = 0; i < Empires.Length; i++)
				if (!Empires[i].HasBeenEliminated)
					return false;

			return true;
		}


		/// <summary>
		/// Positive when this contender ranks above the other. An achieved victory outranks a
		/// non-achieved one. When both or neither have achieved it, the result comes from comparing
		/// the first members' VictoryCondition objects.
		/// </summary>
		public int VictoryCompareTo(VictoryContender otherContender)
		{
			StaticString victoryName = Definition.Name;
			MajorEmpire empire = Empires[0];
			MajorEmpire otherEmpire = otherContender.Empires[0];

			bool empireHasAchievedVictory = empire.HasAchievedVictory(victoryName);
			bool otherEmpireHasAchievedVictory = otherEmpire.HasAchievedVictory(victoryName);

			if (empireHasAchievedVictory && !otherEmpireHasAchievedVictory)
				return +1;

			if (!empireHasAchievedVictory && otherEmpireHasAchievedVictory)
				return -1;

			var reference = empire.GetVictoryCondition(victoryName);
			var otherReference = otherEmpire.GetVictoryCondition(victoryName);
			return reference.CompareTo(otherReference);
		}

		public int GetRank()
		{
			// Reads the rank of the first member, which SetRank keeps equal across all members.
			return Empires[0].GetVictoryCondition(Definition.Name).Rank;
		}

		/// <summary>
		/// Writes the same rank and tie flag to every member, so later calls to GetRank on any
		/// member agree.
		/// </summary>
		public void SetRank(int rank, bool isExAequo = false)
		{
			for (int i = 0; i < Empires.Length; i++)
				Empires[i].SetVictoryConditionRank(Definition.Name, rank, isExAequo);
		}

		public VictoryCondition GetReferenceVictoryCondition()
		{
			return Empires[0].GetVictoryCondition(Definition.Name);
		}


		public VictoryConditionAlert[] GetAlerts()
		{
			return GetEvaluatorDefinition().Alerts;
		}

		/// <summary>
		/// Returns the reference member's per-alert state array and reallocates it zeroed when it
		/// is null or its length differs from the alert count. Resizing therefore clears all
		/// recorded triggers. When the evaluator has no alerts, the existing array, possibly null,
		/// is returned unchanged.
		/// </summary>
		public int[] GetAlertInfoArray()
		{
			var alerts = GetEvaluatorDefinition().Alerts;
			var refEvaluator = GetReferenceVictoryCondition().CurrentEvaluator;

			if (alerts != null)
				if (refEvaluator.LastTurnWhenAlertWasTriggered == null || refEvaluator.LastTurnWhenAlertWasTriggered.Length != alerts.Length)
					refEvaluator.LastTurnWhenAlertWasTriggered = new int[alerts.Length];

			return refEvaluator.LastTurnWhenAlertWasTriggered;
		}
	}
	#endregion

	#region Ctor & overrides
	public VictoryManager()
	{
		// Starting at -1 lets the first check for turn 0 pass the guard in
		// ServerCheckForVictoryConditions.
		this.TurnWhenVictoryConditionsWereLastChecked = -1;
		this.VictoryConditionsRaisedThisTurn = new List<VictoryConditionDefinition>();
		this.VictoryConditionsDisabledThisGame = new List<Cyrotor.StaticString>();
		this.VictoryConditionsDiscardedThisGame = new List<Cyrotor.StaticString>();
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.HasAlreadyWon = serializer.SerializeAttribute<bool>("HasAlreadyWon", this.HasAlreadyWon);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The turn of the last check is saved so a reloaded game does not run a second victory
		// check for a turn already handled.
		this.TurnWhenVictoryConditionsWereLastChecked = serializer.SerializeElement<int>("TurnWhenVictoryConditionsWereLastChecked", this.TurnWhenVictoryConditionsWereLastChecked);
		// These two element names are stepped over without being read into any state.
		serializer.Skip("TurnWhenLastBegun");
		// Only the discarded list is saved. The disabled list is rebuilt from lobby data in
		// InitializeVictoryConditions, which checks Contains before adding so loaded names are not
		// duplicated.
		this.VictoryConditionsDiscardedThisGame = serializer.SerializeElement<Cyrotor.StaticString>("VictoryConditionsDiscardedThisGame", this.VictoryConditionsDiscardedThisGame);
		serializer.Skip("MustStartQuests");
	}

	public override IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
		this.victoryManagementService = this;

		this.VictoryConditions = Databases.GetDatabase<VictoryConditionDefinition>(false);
		Game.AssertNotNull(this.VictoryConditions);

		this.allianceRepositoryService = Services.GetServiceWeakRef<IAllianceRepositoryService>();
		this.sessionService = Services.GetServiceWeakRef<ISessionService>();
		Game.Assert(this.sessionService != null && this.sessionService.Target != null);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();

		// do we include alliances in victory management
		this.AllowAllianceVictory = sessionService.Session.GetLobbyData<Boolean>(VictoryManager.AllowAllianceVictoryLobbyDataName, false);
		// Alliance membership only matters when the lobby allows alliance victory. Subscribing
		// here makes any change to an alliance or its members rebuild the contender cache.
		if (this.AllowAllianceVictory && this.allianceRepositoryService != null && this.allianceRepositoryService.IsAlive)
		{
			foreach (Alliance alliance in this.allianceRepositoryService.Target)
				alliance.OnEmpireCollectionChange += this.Alliance_OnEmpireCollectionChange;
			this.allianceRepositoryService.Target.OnAllianceCollectionChange += this.IAllianceRepository_OnAllianceCollectionChange;
		}

		// Must run before BuildInterpreterContext and before any check, because it fills the
		// disabled list and gives each major empire its victory condition objects, which later
		// GetVictoryCondition calls read.
		this.InitializeVictoryConditions(game);
		this.BuildInterpreterContext();
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVictoryManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IVictoryManagementService>();
	}
	#endregion

	#region Event and properties

	public event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	public event EventHandler<EventArgs> EmpireRanksUpdated;

	public IDatabase<VictoryConditionDefinition> VictoryConditions { get; private set; }

	/// <summary>
	/// The resulting subset of the VictoryConditions database that make it through the disabling filter.
	/// </summary>
	public IEnumerable<VictoryConditionDefinition> VictoryConditionsEnabledThisGame
	{
		get
		{
			// Re-evaluated on every enumeration, so later changes to the disabled list show up on
			// the next loop.
			foreach (VictoryConditionDefinition victoryCondition in this.VictoryConditions)
				if (!this.VictoryConditionsDisabledThisGame.Contains(victoryCondition.Name))
					yield return victoryCondition;
		}
	}

	/// <summary>
	/// The resulting subset of the enabled victory conditions that make it through the discarding filter.
	/// </summary>
	public IEnumerable<VictoryConditionDefinition> VictoryConditionsFilteredThisGame
	{
		get
		{
			// Because this filters a live view, names added to the discarded list by
			// ServerDiscardAllVictoryConditionsRaisedThisTurn drop out of every later check,
			// refresh and alert pass.
			foreach (VictoryConditionDefinition victoryCondition in this.VictoryConditionsEnabledThisGame)
				if (!this.VictoryConditionsDiscardedThisGame.Contains(victoryCondition.Name))
					yield return victoryCondition;
		}
	}

	public VictoryConditionDefinition AchievedVictory
	{
		get
		{
			return this.achievedVictory;
		}
		private set
		{
			// Only the first value assigned sticks. For example, if conditions A then B are
			// raised, AchievedVictory stays A.
			if (this.achievedVictory == null)
				this.achievedVictory = value;
		}
	}

	/// <summary>
	/// The victory condition definition used by default.
	/// </summary>
	public VictoryConditionDefinition DefaultVictory
	{
		get
		{
			// Linear search by name. Returns null when the database has no condition with the
			// default name.
			foreach (VictoryConditionDefinition victoryConditionDefinition in this.VictoryConditions)
				if (victoryConditionDefinition.Name == VictoryManager.DefaultVictoryName)
					return victoryConditionDefinition;

			return null;
		}
	}

	/// <summary>
	/// Set by lobby data to determine whether the alliance repository should be used to manage victory conditions.
	/// </summary>
	public bool AllowAllianceVictory { get; private set; }

	public bool HasAlreadyWon { get; set; }

	private InterpreterContext InterpreterContext { get; set; }

	private int TurnWhenVictoryConditionsWereLastChecked { get; set; }

	private List<VictoryConditionDefinition> VictoryConditionsRaisedThisTurn { get; set; }

	/// <summary>
	/// The victory conditions that are disabled for this game by the session settings.
	/// </summary>
	private List<StaticString> VictoryConditionsDisabledThisGame
	{
		get;
		set;
	}

	/// <summary>
	/// The victory conditions that are discarded for the rest of the game; serialized into the save file.
	/// </summary>
	private List<StaticString> VictoryConditionsDiscardedThisGame
	{
		get;
		set;
	}
	#endregion

	#region Interface implementation
	void IVictoryManagementService.ServerCheckForVictoryConditions(
		PlayerController serverPlayerController, int turn, Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName)
	{
		// Each turn is checked at most once. A repeated or older turn number only logs a warning.
		if (turn <= this.TurnWhenVictoryConditionsWereLastChecked)
		{
			Game.LogWarning("Skipping check because victory conditions have already been already checked for turn: {0} (last checked: {1}).", turn, this.TurnWhenVictoryConditionsWereLastChecked);
			return;
		}

		this.TurnWhenVictoryConditionsWereLastChecked = turn;
		this.VictoryConditionsRaisedThisTurn.Clear();
		// Refreshes game-wide values, scores and Highest...Score entries first, so evaluators see
		// the current turn's state.
		RefreshInterpreterContext();
		var empiresIndices = new List<int>();
		var victoryConditionsNames = new List<StaticString>();

		foreach (var victoryConditionDefinition in this.VictoryConditionsFilteredThisGame)
		{
			if (!victoryConditionDefinition.Active)
				continue;

			var contendersList = this.RetrieveVictoryContenderList(victoryConditionDefinition);
			for (int c = 0; c < contendersList.Count; c++)
			{
				VictoryContender contender = contendersList[c];

				// no need to evaluate victory conditions 
				// for empires that were previously eliminated
				if (contender.HasBeenEliminated())
					continue;

				this.SetupInterpreterContextForContender(contender);
				var evaluator = contender.GetEvaluatorDefinition();
				if (evaluator.Evaluate(this.InterpreterContext))
				{
					for (int e = 0; e < contender.Empires.Length; e++)
					{
						var contenderEmpire = contender.Empires[e];
						// The empire indices and condition names grow in step, one pair per
						// victorious empire. For example, a two-member alliance winning condition
						// X adds two indices and two copies of X, so the order can pair them by
						// position.
						empiresIndices.Add(contenderEmpire.Index);
						victoryConditionsNames.Add(victoryConditionDefinition.Name);
						this.OnVictoryConditionRaised(new VictoryConditionRaisedEventArgs(victoryConditionDefinition, contenderEmpire));

						// Record the victorious empire per victory condition name
						if (!victoriousEmpiresPerVictoryConditionName.ContainsKey(victoryConditionDefinition.Name))
							victoriousEmpiresPerVictoryConditionName[victoryConditionDefinition.Name] = new List<int>();
						victoriousEmpiresPerVictoryConditionName[victoryConditionDefinition.Name].Add(contenderEmpire.Index);
					}
				}
			}
		}

		// Post a single order for all the victories
		if (empiresIndices.Count > 0)
		{
			// All pairs found this turn go into one order. When nothing was achieved, no order is
			// posted.
			var order = new OrderAchieveVictory(empiresIndices.ToArray(), victoryConditionsNames.ToArray());
			serverPlayerController.PostOrder(order);
		}
	}

	void IVictoryManagementService.ServerDiscardAllVictoryConditionsRaisedThisTurn()
	{
		if (this.VictoryConditionsRaisedThisTurn != null && this.VictoryConditionsRaisedThisTurn.Count > 0)
		{
			for (int i = 0; i < this.VictoryConditionsRaisedThisTurn.Count; i++)
			{
				var victoryConditionDefinition = this.VictoryConditionsRaisedThisTurn[i];
				// Moving raised names into the discarded list removes those conditions from every
				// later filtered pass. Because that list is saved, this lasts for the rest of the
				// game.
				if (!this.VictoryConditionsDiscardedThisGame.Contains(victoryConditionDefinition.Name))
					this.VictoryConditionsDiscardedThisGame.Add(victoryConditionDefinition.Name);
			}
		}
	}

	void IVictoryManagementService.ClientCheckForAlerts()
	{
		// Skipped before the first turn and once this client has recorded a win.
		if (this.Game.Turn <= 0 || this.HasAlreadyWon)
			return;

		this.RefreshInterpreterContext();

		foreach (var victoryConditionDefinition in this.VictoryConditionsFilteredThisGame)
		{
			if (!victoryConditionDefinition.Active)
				continue;

			var contendersList = this.RetrieveVictoryContenderList(victoryConditionDefinition);
			for (int c = 0; c < contendersList.Count; c++)
			{
				VictoryContender contender = contendersList[c];

				// no need to evaluate alerts for empires
				// that were previously eliminated
				if (contender.HasBeenEliminated())
					continue;

				var alerts = contender.GetAlerts();
				// This call may reset the reference member's array to zeros when the alert count
				// changed, so it must run before the state is read below.
				var alertInfoArray = contender.GetAlertInfoArray();
				var refVictoryCondition = contender.GetReferenceVictoryCondition();
				var refEvaluator = refVictoryCondition.CurrentEvaluator;

				this.SetupInterpreterContextForContender(contender);

				if (alerts != null)
				{
					// Alert state per entry: 0 means never triggered, a positive value is the turn
					// it last fired, and a negative value marks a past trigger. An entry is
					// evaluated at 0, or at any value when the alert repeats.
					for (int n = 0; n < alerts.Length; n++)
					{
						var alert = alerts[n];
						if (alert == null)
							continue;

						// If the alert is repeatable or 
						//if the alert wasn't evaluated true yet this game, then check
						//if the alert must be evaluated for this empire, check the evaluation
						if (alertInfoArray[n] == 0 || alert.Repeat)
						{
							// Worked example: a non-repeating alert that fires on turn 5 stores 5
							// and is never evaluated again. A repeating alert that fires on turn
							// 5, fails on turn 8 and fires again on turn 9 goes 5, then -5, then
							// 9.
							if (alert.Evaluate(this.InterpreterContext))
								alertInfoArray[n] = this.Game.Turn;
							else if (alertInfoArray[n] > 0)
								alertInfoArray[n] = -alertInfoArray[n]; // make it a one time alert check only
						}
					}

					// Propagate the alert info to other contenders
					if (contender.Empires.Length > 1)
					{
						// Only the first member's array is updated above, so it is copied into
						// fresh arrays for the other alliance members. They all end up with equal
						// but separate state.
						for (int n = 1; n < contender.Empires.Length; n++)
						{
							var victoryCondition = contender.Empires[n].GetVictoryCondition(victoryConditionDefinition.Name);
							var evaluator = victoryCondition.CurrentEvaluator;
							// The count comes from the reference array, which GetAlertInfoArray
							// has already sized to the alert count.
							var count = refEvaluator.LastTurnWhenAlertWasTriggered.Length;
							evaluator.LastTurnWhenAlertWasTriggered = new int[count];
							Array.Copy(refEvaluator.LastTurnWhenAlertWasTriggered, evaluator.LastTurnWhenAlertWasTriggered, count);
						}
					}
				}
			}
		}

		// Raise imminent alerts
		foreach (var victoryConditionDefinition in this.VictoryConditionsFilteredThisGame)
		{
			// This second pass runs after every contender's alert state is updated and reports
			// only alerts whose stored turn is at least the current turn, meaning fired on this
			// call.
			if (!victoryConditionDefinition.Active)
				continue;

			var contendersList = this.RetrieveVictoryContenderList(victoryConditionDefinition);
			for (int c = 0; c < contendersList.Count; c++)
			{
				VictoryContender contender = contendersList[c];

				// no need to evaluate alerts for empires
				// that were previously eliminated
				if (contender.HasBeenEliminated())
					continue;

				var alerts = contender.GetAlerts();
				var alertInfoArray = contender.GetAlertInfoArray();
				var refVictoryCondition = contender.GetReferenceVictoryCondition();

				bool imminentVictoryNotRaised = false;
				if (alerts != null)
				{
					for (int n = 0; n < alerts.Length; n++)
					{
						if (alertInfoArray == null || n >= alertInfoArray.Length || alertInfoArray[n] < this.Game.Turn)
							continue;

						var alert = alerts[n];
						if (alert == null)
							continue;

						// The flag makes sure at most one imminent-victory event is sent per
						// contender per call, however many of its alerts fired.
						if (!imminentVictoryNotRaised)
						{
							imminentVictoryNotRaised = true;
							var eventService = Services.GetService<IEventService>();
							if (contender.IsAllianceContender())
							{
								Alliance alliance;
								// An alliance that has disappeared from the repository gets no
								// notification.
								if (this.allianceRepositoryService.Target.TryGetAlliance(contender.AllianceGUID, out alliance))
									eventService.Notify(new EventAllianceVictoryImminent(alliance, refVictoryCondition));
							}
							else
								eventService.Notify(new EventEmpireVictoryImminent(contender.Empires[0], refVictoryCondition));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Ranks cover every enabled condition, including discarded or inactive ones, unlike the
	/// victory and alert checks.
	/// </summary>
	void IVictoryManagementService.ClientRefreshEmpireRanks()
	{
		this.RefreshInterpreterContext();

		foreach (var victoryConditionDefinition in this.VictoryConditionsEnabledThisGame)
		{
			var contendersList = this.RetrieveVictoryContenderList(victoryConditionDefinition);
			// compare victory conditions and sort them this way
			// the victory condition to be placed first is the greater one
			contendersList.Sort((VictoryContender left, VictoryContender right) =>
				{
					// Swapping the arguments sorts in descending order, so the strongest contender
					// comes first.
					return right.VictoryCompareTo(left);
				});

			for (int i = 0; i < contendersList.Count; i++)
			{
				VictoryContender contender = contendersList[i];
				// Rank is the position after sorting, but a tie takes the previous contender's
				// rank and marks both as tied. Example: A > B == C > D gives ranks 0, 1, 1, 3.
				int rank = i;
				bool isExAequo = false;
				if (i > 0)
				{
					var previousContender = contendersList[i - 1];
					isExAequo = 0 == previousContender.VictoryCompareTo(contender);
					if (isExAequo)
					{
						int previousRank = previousContender.GetRank();
						previousContender.SetRank(previousRank, true);
						rank = previousRank;
					}
				}

				contender.SetRank(rank, isExAequo);
			}
		}
		// Raised once after all conditions are ranked, not per condition.
		if (this.EmpireRanksUpdated != null)
			this.EmpireRanksUpdated(this, new EventArgs());
	}

	void IVictoryManagementService.ClientSetAchievedVictory(StaticString[] achievedVictories)
	{
		// Only the first name is matched, and only among filtered conditions. Because
		// AchievedVictory keeps its first value, this has no effect once a victory is recorded.
		foreach (var victoryConditionDefinition in this.VictoryConditionsFilteredThisGame)
			if (victoryConditionDefinition.Name == achievedVictories[0])
			{
				this.AchievedVictory = victoryConditionDefinition;
				break;
			}
	}

	void IVictoryManagementService.ClientBeginTurn()
	{
		// Compute the number of non eliminated major empires
		int nonElimintaedMajorEmpire = 0;
		// Counted in a full first pass so every empire, eliminated or not, receives the same total
		// in the second pass.
		foreach (var majorEmpire in Game.EnumerableMajorEmpires)
			if (!majorEmpire.HasBeenEliminated)
				nonElimintaedMajorEmpire++;

		foreach (var majorEmpire in Game.EnumerableMajorEmpires)
		{
			majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfNonEliminatedMajorEmpires, nonElimintaedMajorEmpire);
			// Refreshing applies the new base value to each empire's derived properties.
			majorEmpire.Refresh(false);
		}
	}

	float IVictoryManagementService.GetPropertyValue(StaticString propertyName)
	{
		return this.simulationObject.GetPropertyValue(propertyName);
	}

	void IVictoryManagementService.ForceRiseVictory(VictoryConditionDefinition victoryCondition, Empire empire)
	{
		// Bypasses the evaluators. The raise runs on this instance, while the order goes through
		// the empire's own server player controller.
		this.OnVictoryConditionRaised(new VictoryConditionRaisedEventArgs(victoryCondition, empire));
		var order = new OrderAchieveVictory(empire.Index, victoryCondition.Name);
		empire.PlayerControllers.Server.PostOrder(order);
	}
	#endregion

	#region Private methods
	protected override void Releasing()
	{
		if (this.InterpreterContext != null)
		{
			this.InterpreterContext.Clear();
			this.InterpreterContext = null;
		}

		this.VictoryConditions = null;
		this.victoryManagementService = null;

		// Mirrors the subscriptions made in LoadGame under the same condition, so handlers are
		// removed from exactly the alliances they were added to.
		if (this.AllowAllianceVictory && this.allianceRepositoryService != null && this.allianceRepositoryService.IsAlive)
		{
			foreach (Alliance alliance in this.allianceRepositoryService.Target)
				alliance.OnEmpireCollectionChange -= this.Alliance_OnEmpireCollectionChange;
			this.allianceRepositoryService.Target.OnAllianceCollectionChange -= this.IAllianceRepository_OnAllianceCollectionChange;
		}
		this.allianceRepositoryService = null;
		this.sessionService = null;

		if (this.simulationObject != null)
		{
			this.simulationObject.Dispose();
			this.simulationObject = null;
		}

		base.Releasing();
	}

	/// <summary>
	/// Deduplicates the raised list per definition and records the first achieved victory. The
	/// event itself fires on every call, so alliance members each get their own raise.
	/// </summary>
	private void OnVictoryConditionRaised(VictoryConditionRaisedEventArgs e)
	{
		// For now, be sure we raise a victory only once
		if (!this.VictoryConditionsRaisedThisTurn.Contains(e.VictoryConditionDefinition))
		{
			this.VictoryConditionsRaisedThisTurn.Add(e.VictoryConditionDefinition);
			this.AchievedVictory = e.VictoryConditionDefinition;
		}

		if (this.VictoryConditionRaised != null)
			this.VictoryConditionRaised(this, e);
	}

	private void InitializeVictoryConditions(Game game)
	{
		var sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		Game.AssertNotNull(sessionService.Session);

		foreach (var victoryConditionDefinition in this.VictoryConditions)
		{
			string victoryConditionDefinitionSettingName = victoryConditionDefinition.SettingName.ToString().ToLowerInvariant();
			bool disableConditionThisGame = false;
			// A condition stays enabled only when its lobby setting is present and reads true.
			// When the setting is absent or false, the condition is both disabled and discarded.
			if (sessionService.Session.GetLobbyData(victoryConditionDefinitionSettingName) != null)
				disableConditionThisGame = sessionService.Session.GetLobbyData<bool>(victoryConditionDefinitionSettingName, false);

			if (!disableConditionThisGame)
			{
				if (!this.VictoryConditionsDisabledThisGame.Contains(victoryConditionDefinition.Name))
				{
					this.VictoryConditionsDisabledThisGame.Add(victoryConditionDefinition.Name);
					Cyrotor.Diagnostics.Log("Disabling victory condition '{0}'.", victoryConditionDefinition.Name);
				}

				if (!this.VictoryConditionsDiscardedThisGame.Contains(victoryConditionDefinition.Name))
				{
					this.VictoryConditionsDiscardedThisGame.Add(victoryConditionDefinition.Name);
					Cyrotor.Diagnostics.Log("Discarding victory condition '{0}'.", victoryConditionDefinition.Name);
				}
			}
		}

		// Give major empires references to their victory conditions
		var victoryConditionNames = new List<StaticString>();
		// Each major empire receives condition objects only for enabled names, so later lookups
		// are limited to those.
		foreach (var victoryConditionDefinition in this.VictoryConditionsEnabledThisGame)
			victoryConditionNames.Add(victoryConditionDefinition.Name);

		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
			majorEmpire.LoadVictoryConditions(victoryConditionNames);
	}

	private void BuildInterpreterContext()
	{
		var sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull(sessionService);
		Game.AssertNotNull(sessionService.Session);

		// The context exposes this manager's simulation object under the name VictoryManager,
		// built from the default class descriptor plus any modifiers chosen in the lobby.
		this.InterpreterContext = new InterpreterContext();
		this.simulationObject = new SimulationObject("VictoryManager");
		this.InterpreterContext.Register("VictoryManager", this.simulationObject);
			
		var simulationDescriptors = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>();
		Game.AssertNotNull(simulationDescriptors);
		SimulationDescriptor simulationDescriptor;
		if (!simulationDescriptors.TryGetValue(VictoryManager.DefaultClass, out simulationDescriptor))
				Game.LogError("Could not retrieve SimulationDescriptor '{0}'", VictoryManager.DefaultClass);
		this.simulationObject.AddDescriptor(simulationDescriptor);

		string victoryModifierDescriptorsFilter = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(LobbyDataFilterKey);
		if (!string.IsNullOrEmpty(victoryModifierDescriptorsFilter))
		{
			// The registry value lists lobby keys. For each key whose lobby value is non-empty, a
			// descriptor named from both is added when it exists. For example, key Size with value
			// Large looks up VictoryModifierSizeLarge.
			var lobbyDataFilters = victoryModifierDescriptorsFilter.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
			if (lobbyDataFilters.Length > 0 && sessionService != null && sessionService.Session != null)
			{
				for (int i = 0; i < lobbyDataFilters.Length; i++)
				{
					var lobbyDataFilter = lobbyDataFilters[i];
					var sessionLobbyDataValue = sessionService.Session.GetLobbyData<string>(lobbyDataFilter.ToString().ToLowerInvariant(), null);
					if (!string.IsNullOrEmpty(sessionLobbyDataValue))
					{
						var simulationDescriptorName = string.Format("VictoryModifier{0}{1}", lobbyDataFilter, sessionLobbyDataValue);
						if (simulationDescriptors.TryGetValue(simulationDescriptorName, out simulationDescriptor))
							this.simulationObject.AddDescriptor(simulationDescriptor);
					}
				}
			}
		}
		// Refreshing after all descriptors are added makes the simulation object's property values
		// include the lobby modifiers that GetPropertyValue reads.
		this.simulationObject.Refresh();
	}

	private void SetupInterpreterContextForContender(VictoryContender contender)
	{
		// Alliance evaluators see the sum of the members' solo scores and the member count. Those
		// scores come from ComputeSoloScoresForContender, which must run first in the same
		// refresh. This branch does not rebind Empire, so it keeps whatever an earlier call
		// registered.
		if (contender.IsAllianceContender())
		{
			float summedMajorEmpiresScore = 0f;
			for (int e = 0; e < contender.Empires.Length; e++)
			{
				MajorEmpire empire = contender.Empires[e];
				var victoryCondition = empire.GetVictoryCondition(contender.Definition.Name);
				summedMajorEmpiresScore += victoryCondition.SoloEvaluator.Score;
			}
			this.InterpreterContext.Register("SummedMajorEmpiresScore", summedMajorEmpiresScore);
			this.InterpreterContext.Register("NumberOfMajorEmpiresInAlliance", contender.Empires.Length);
		}
		else
		{
			var empire = contender.Empires[0];
			this.InterpreterContext.Register("Empire", empire.SimulationObject);
		}
	}

	private void ComputeSoloScoresForContender(VictoryContender contender)
	{
		for (int m = 0; m < contender.Empires.Length; m++)
		{
			MajorEmpire majorEmpire = contender.Empires[m];
			var victoryCondition = majorEmpire.GetVictoryCondition(contender.Definition.Name);
			this.InterpreterContext.Register("Empire", majorEmpire.SimulationObject);
			// Each member is scored by the solo evaluator against its own simulation object. After
			// the loop, Empire is bound to the last member.
			victoryCondition.SoloEvaluator.Score = contender.Definition.SoloEvaluator.ComputeScore(InterpreterContext);
		}
	}

	private void RefreshInterpreterContext()
	{
		Game.Assert(this.InterpreterContext != null);
		Game.Assert(this.Game != null);

		this.InterpreterContext.Register("Turn", (float)this.Game.Turn);

		Game.Assert(this.sessionService != null && this.sessionService.Target != null);
		// Timer progress is exposed only when the game server has an enabled global timer;
		// otherwise it is registered as 0.
		var gameServer = ((global::Session)sessionService.Target.Session).GameServer as GameServer;
		if (gameServer != null && gameServer.GlobalGameTimer != null && gameServer.GlobalGameTimer.Enabled == true)
			this.InterpreterContext.Register("GlobalGameTimerProgress", gameServer.GlobalGameTimer.Progress);
		else
			this.InterpreterContext.Register("GlobalGameTimerProgress", 0.0f);

		float numberOfMajorEmpires = 0.0f;
		float numberOfMajorEmpiresEliminated = 0.0f;
		float numberOfMajorEmpiresLeft = 0.0f;
		// Eliminated plus remaining always equals the total, since every empire falls into exactly
		// one branch.
		foreach (var majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			numberOfMajorEmpires++;
			if (majorEmpire.HasBeenEliminated)
				numberOfMajorEmpiresEliminated++;
			else
				numberOfMajorEmpiresLeft++;
		}

		this.InterpreterContext.Register("NumberOfMajorEmpires", numberOfMajorEmpires);
		this.InterpreterContext.Register("NumberOfMajorEmpiresEliminated", numberOfMajorEmpiresEliminated);
		this.InterpreterContext.Register("NumberOfMajorEmpiresLeft", numberOfMajorEmpiresLeft);

		// Refresh victory conditions datas
		foreach (var victoryConditionDefinition in this.VictoryConditionsFilteredThisGame)
		{
			if (!victoryConditionDefinition.Active)
				continue;

			var contendersList = this.RetrieveVictoryContenderList(victoryConditionDefinition);
			for (int c = 0; c < contendersList.Count; c++)
			{
				VictoryContender contender = contendersList[c];

				// no need to evaluate victory conditions 
				// for empires that were previously eliminated
				if (contender.HasBeenEliminated())
					continue;

				// evaluator must be contender specific
				this.ComputeSoloScoresForContender(contender);

				// evaluator must be contender specific
				this.SetupInterpreterContextForContender(contender);
				var evaluator = contender.GetEvaluatorDefinition();
				// Score, progress and objective are computed once for the contender, then copied
				// to each member's victory condition. This keeps all members of an alliance equal.
				float score = evaluator.ComputeScore(this.InterpreterContext);
				float progress = evaluator.ComputeProgress(this.InterpreterContext);
				int discreteProgress = evaluator.ComputeDiscreteProgress(this.InterpreterContext);
				int discreteObjective = evaluator.ComputeDiscreteObjective(this.InterpreterContext);

				// but propagation must be for all empires
				for (int e = 0; e < contender.Empires.Length; e++)
				{
					MajorEmpire contenderEmpire = contender.Empires[e];
					var victoryCondition = contenderEmpire.GetVictoryCondition(victoryConditionDefinition.Name);
					victoryCondition.Score = score;
					victoryCondition.Progress = progress;
					victoryCondition.DiscreteProgress = discreteProgress;
					victoryCondition.DiscreteObjective = discreteObjective;
				}
			}
		}

		// Summarize highest scores
		Dictionary<StaticString, float> highestScoreByVictoryConditionType = new Dictionary<StaticString, float>();
		// Eliminated empires are left out of the highest scores. Example: two surviving empires
		// scoring 3 and 7 on condition X register HighestXScore as 7.
		foreach (var empire in this.Game.EnumerableMajorEmpires)
		{
			if (!empire.HasBeenEliminated)
				foreach (var victoryCondition in empire.VictoryConditions)
				{
					var victoryConditionName = victoryCondition.Definition.Name;
					if (!highestScoreByVictoryConditionType.ContainsKey(victoryConditionName))
						highestScoreByVictoryConditionType[victoryConditionName] = victoryCondition.Score;
					else if (victoryCondition.Score > highestScoreByVictoryConditionType[victoryConditionName])
						highestScoreByVictoryConditionType[victoryConditionName] = victoryCondition.Score;
				}
		}
		// These names are registered only after the per-contender pass, so expressions evaluated
		// in that pass cannot see this call's values. The checks that run after the refresh do see
		// them.
		foreach (var keyPair in highestScoreByVictoryConditionType)
		{
			var name = string.Format("Highest{0}Score", keyPair.Key);
			this.InterpreterContext.Register(name, keyPair.Value);
		}
	}

	/// <summary>
	/// Called when alliances change, because cached contender lists would otherwise keep old
	/// groupings. Only enabled conditions are rebuilt; others are rebuilt on demand.
	/// </summary>
	private void RefreshVictoryContenders()
	{
		// clear all cached data
		this.cachedContendersByVictoryType.Clear();

		// recompute contenders
		foreach (var victoryConditionDefinition in this.VictoryConditionsEnabledThisGame)
			this.RetrieveVictoryContenderList(victoryConditionDefinition);
	}

	private List<VictoryContender> RetrieveVictoryContenderList(VictoryConditionDefinition victoryConditionDefinition)
	{
		if (!this.cachedContendersByVictoryType.ContainsKey(victoryConditionDefinition.Name))
		{
			var contendersList = this.BuildVictoryContenderList(victoryConditionDefinition);
			this.cachedContendersByVictoryType.Add(victoryConditionDefinition.Name, contendersList);
		}
		return this.cachedContendersByVictoryType[victoryConditionDefinition.Name];
	}

	private List<VictoryContender> BuildVictoryContenderList(VictoryConditionDefinition victoryConditionDefinition)
	{
		// do we have aliances active
		bool doWeHaveActiveAlliances = this.AllowAllianceVictory && victoryConditionDefinition.AllianceEvaluator != null;

		List<MajorEmpire> remainingContenders = new List<MajorEmpire>(this.Game.EnumerableMajorEmpires);
		List<VictoryContender> contendersList = new List<VictoryContender>();
		if (doWeHaveActiveAlliances)
		{
			// step 1 : treat alliances as aggregate contenders
			if (this.allianceRepositoryService.IsAlive)
				foreach (Alliance alliance in this.allianceRepositoryService.Target)
				{
					GameEntityGUID allianceGUID = alliance.GUID;
					// Empty alliances are skipped, and their former members are scored alone in
					// step 2.
					if (alliance.EmpireCount > 0)
					{
						var victoryContender = new VictoryContender()
						{
							Empires = alliance.Select((AllianceEmpire allianceEmpire) => allianceEmpire.Empire as MajorEmpire).ToArray(),
							Definition = victoryConditionDefinition,
							AllianceGUID = allianceGUID
						};
						contendersList.Add(victoryContender);
						for (int e = 0; e < victoryContender.Empires.Length; e++)
						{
							var majorEmpire = victoryContender.Empires[e];
							// Each member's victory condition records which alliance it competed
							// under for this condition. Members are then removed so step 2 does
							// not add them again.
							majorEmpire.GetVictoryCondition(victoryConditionDefinition.Name).AllianceGUID = allianceGUID;
							remainingContenders.Remove(majorEmpire);
						}
					}
				}
		}

		// step 2 : treat the remaining major empire as normal aggregate contenders : 1 element in every aggregate
		var victoryContenderFinal = new VictoryContender();
		// VictoryContender is a struct, so each Add stores a copy. A new one-element array is
		// assigned each time, so the stored entries never share members.
		for (int i = 0; i < remainingContenders.Count; i++)
		{
			GameEntityGUID emptyAllianceGUID = GameEntityGUID.Zero;
			victoryContenderFinal.Empires = new[] { remainingContenders[i] };
			// Resets any alliance GUID an earlier build left on this empire's victory condition.
			victoryContenderFinal.Empires[0].GetVictoryCondition(victoryConditionDefinition.Name).AllianceGUID = emptyAllianceGUID;
			victoryContenderFinal.Definition = victoryConditionDefinition;
			victoryContenderFinal.AllianceGUID = emptyAllianceGUID;
			contendersList.Add(victoryContenderFinal);
		}
		return contendersList;
	}

	private void IAllianceRepository_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Keeps a handler on every alliance currently in the repository, so changes to membership
		// in new alliances also trigger a rebuild.
		if (e.Action == CollectionChangeAction.Add)
		{
			var alliance = e.Element as Alliance;
			alliance.OnEmpireCollectionChange += this.Alliance_OnEmpireCollectionChange;
		}
		else if (e.Action == CollectionChangeAction.Remove)
		{
			var alliance = e.Element as Alliance;
			alliance.OnEmpireCollectionChange -= this.Alliance_OnEmpireCollectionChange;
		}

		// Rebuild the contenders first, then the ranks, then the alerts, because ranks and alerts
		// read the cached contender lists.
		this.RefreshVictoryContenders();
		this.victoryManagementService.ClientRefreshEmpireRanks();
		this.victoryManagementService.ClientCheckForAlerts();
	}

	private void Alliance_OnEmpireCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// A member joining or leaving changes the grouping, so the same rebuild, rank and alert
		// steps run as for a change in the alliance collection.
		this.RefreshVictoryContenders();
		this.victoryManagementService.ClientRefreshEmpireRanks();
		this.victoryManagementService.ClientCheckForAlerts();
	}
	#endregion
}
