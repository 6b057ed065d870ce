/*
 * Reacts to synchronization state changes by publishing the state to the lobby and, on a new
 * checksum mismatch, prompting the host or downloading dumps from the human players who are out of
 * sync. Also keeps a registry of server encounters keyed by encounter GUID, which counts, looks
 * up, enumerates and disposes them. The rest are order preprocessors. Each checks an order against
 * the repositories, databases and services it refers to, and returns false with a log message at
 * the first check that fails. The turn of the last desync prompt and the encounter dictionary are
 * the shared state.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

#endregion

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer
{

	// Methods
	private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		Network.Log("Synchronization state is '{0}'.", new object[] { e.SyncState });
		// The lobby gets every state change, stored as the enum's string, before the mismatch
		// check runs, so it also sees transitions that never lead to a prompt.
		this.Session.SetLobbyData(LobbyData.GameSyncState, e.SyncState.ToString());

		// Reacts only when the state moves into ChecksumMismatch from Synchronized or
		// not checked yet (Unset), and at most once per turn. Without the turn guard, a player flipping in
		// and out of mismatch would prompt the host repeatedly.
		if (e.SyncState == SynchronizationState.ChecksumMismatch
			&& (e.LastSyncState == SynchronizationState.Synchronized || e.LastSyncState == SynchronizationState.Unset)
			&& this.lastDesyncNotifTurn < this.Game.Turn)
		{
			// The turn is recorded before either branch, so both the forced dump download and the
			// prompt count as this turn's single notification.
			this.lastDesyncNotifTurn = this.Game.Turn;

			// With the debug flag set, the prompt is skipped and dumps are downloaded at once.
			if (NetworkDebug.Instance.ForceDownloadDumps)
			{
				this.DownloadAllDesyncHumanDumps();
				return;
			}

			Gui.GuiService.ShowMessage("%DesyncDetectedDescription", MessageBoxType.IMPORTANT, OnDesyncMessageValidated, "%DesyncDetectedTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
		}
	}

	private void OnDesyncMessageValidated(object sender, MessageBoxResultEventArgs e)
	{
		// Any result other than Ok leaves things as they are; because the turn was already
		// recorded, the host is not asked again until a later turn.
		if (e.Result != MessageBoxResult.Ok)
		{
			return;
		}

		DownloadAllDesyncHumanDumps();
	}

	[SuppressMessage("ReSharper", "AccessToModifiedClosure")]
	private void DownloadAllDesyncHumanDumps()
	{
		// Only Graphical players whose state is ChecksumMismatch when this runs are selected, and
		// they are passed to DownloadDumps by SteamID. Players who resynced while the prompt was
		// open drop out, and the array may be empty.
		DownloadDumps(playerRepositoryService.Target.Where(p => p.Type == PlayerType.Graphical && p.SynchronizationState == SynchronizationState.ChecksumMismatch).Select(p => p.SteamID).ToArray());
	}

	// Properties
	public int ServerEncountersCount => serverEncountersByGUID.Count;

    /// <summary>
    /// An encounter counts as active when its encounter object is missing, or when it is unfinished
    /// and still in its initial execution. For example, the entries {null, no encounter, Finished,
    /// unfinished initial} give 2.
    /// </summary>
    public int ActiveServerEncountersCount
    {
        get
        {
            // Skips the loop entirely when nothing is registered.
            if (ServerEncountersCount == 0)
                return 0;

            int activeServerEncounterCount = 0;
            foreach (ServerEncounter serverEncounter in serverEncountersByGUID.Values)
            {
                // Null entries are skipped and never counted.
                if (serverEncounter == null)
                    continue;
                var encounter = serverEncounter.GetEncounter();
                if (encounter == null || (encounter.State != EncounterState.Finished && encounter.IsInitialExecution))
                    ++activeServerEncounterCount;
            }

            return activeServerEncounterCount;
        }
    }
	// Methods
	public bool TryGetValue(GameEntityGUID guid, out ServerEncounter serverEncounter)
	{
		return this.serverEncountersByGUID.TryGetValue(guid, out serverEncounter);
	}

	public void ClearServerEncounters()
	{
		// Every registered encounter is disposed before the dictionary is emptied, so nothing
		// remains in the registry afterwards.
		foreach (ServerEncounter serverEncounter in this.serverEncountersByGUID.Values)
		{
			serverEncounter.Dispose();
		}
		this.serverEncountersByGUID.Clear();
	}

	public void Register(ServerEncounter instance)
	{
		if (instance == null)
		{
			return;
		}
		// A null instance is ignored. Dictionary.Add throws if an encounter with the same GUID is
		// already registered, so each GUID can be registered only once until it is unregistered.
		this.serverEncountersByGUID.Add(instance.EncounterGUID, instance);
	}

	public void Unregister(ServerEncounter instance)
	{
		if (instance == null)
		{
			return;
		}
		// Removing a GUID that is not registered does nothing, because Dictionary.Remove just
		// returns false.
		this.serverEncountersByGUID.Remove(instance.EncounterGUID);
	}

	public IEnumerator<ServerEncounter> GetEnumerator()
	{
		// Yields the encounters lazily. Register, Unregister or ClearServerEncounters during the
		// enumeration makes the dictionary enumerator throw.
		foreach (ServerEncounter item in serverEncountersByGUID.Values)
		{
			yield return item;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		// The non-generic path enumerates the dictionary itself, so it yields key/value pairs
		// rather than bare ServerEncounter values.
		return serverEncountersByGUID.GetEnumerator();
	}

	private bool AIClientStateChangePreprocessor(OrderAIClientStateChange order)
	{
		// Every AI client state change order is accepted with no checks.
		return true;
	}

	private bool AchieveVictoryPreprocessor(OrderAchieveVictory order)
	{
		// EmpireIndexes and VictoryTypes are paired by position. For example, {0, 2} with {A, B}
		// gives empire 0 type A and empire 2 type B, so both arrays must be non-empty and the same
		// length.
		if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
		{
			global::Game.LogWarning("Order preprocessor failed because the Empire index array is not valid.");
			return false;
		}

		if (order.VictoryTypes == null || order.VictoryTypes.Length == 0)
		{
			global::Game.LogWarning("Order preprocessor failed because the VictoryTypes array is not valid.");
			return false;
		}

		if (order.EmpireIndexes.Length != order.VictoryTypes.Length)
		{
			global::Game.LogWarning("Order preprocessor failed because the empire index and victory type arrays have different sizes.");
			return false;
		}

		// Each index must be within Game.Empires, name a MajorEmpire and not be eliminated. One
		// bad entry rejects the whole order.
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length)
			{
				global::Game.LogWarning("Order preprocessor failed because the Empire index is not valid.");
				return false;
			}

			// The 'as' cast gives null for empires that are not MajorEmpire, which the next check
			// turns into a failure.
			MajorEmpire majorEmpire = this.Game.Empires[order.EmpireIndexes[i]] as MajorEmpire;
			if (majorEmpire == null)
			{
				global::Game.LogWarning("Order preprocessor failed because the Empire#{0} is not a Major empire", order.EmpireIndexes[i]);
				return false;
			}
			if (majorEmpire.HasBeenEliminated)
			{
				global::Game.LogWarning("Order preprocessor failed because the Empire#{0} is already eliminated", order.EmpireIndexes[i]);
				return false;
			}
		}

		return true;
	}

	private bool AddExperienceToFleetsPreprocessor(OrderAddExperienceToFleets order)
	{
		// The repository is fetched on every call, and a missing service rejects the order.
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "The game entity repository cannot be found");
			return false;
		}

		if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "There are no fleets to add experience to");
			return false;
		}

		// Each GUID must be valid, present in the repository and a Fleet. The first failure
		// rejects the order without checking the rest.
		for (int index = 0; index < order.FleetGUIDs.Length; index++)
		{
			// Check that the GUID is not null or empty or invalid.
			GameEntityGUID guid = order.FleetGUIDs[index];
			if (!guid.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The fleet GUID is invalid");
				return false;
			}

			// Check that the repository contains an entry for this GUID.
			IGameEntity entity;
			if (!gameEntityRepositoryService.TryGetValue(guid, out entity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The fleet could not be found in the repository");
				return false;
			}

			// Check that the game entity is a Fleet.
			var unit = entity as Fleet;
			if (unit == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The entity with GUID {0} is not a fleet", guid);
				return false;
			}
		}

		return true;
	}

	private bool AddLevelsToHeroesPreprocessor(OrderAddLevelsToHeroes order)
	{
		// Check that the game entity repository service exists.
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			global::Game.LogWarning("Preprocessor failed because the game entity repository service is not available");
			return false;
		}

		// Check that there are heroes to deal with.
		if (order.HeroGUIDs == null || order.HeroGUIDs.Length <= 0)
		{
			global::Game.LogWarning("Preprocessor failed because there are no hero guids");
			return false;
		}

		// Check that the number of levels to add is not 0 or negative.
		if (order.Amount <= 0f)
		{
			global::Game.LogWarning("Preprocessor failed because the amount is <= 0");
			return false;
		}

		// Check that we can find all the heroes in the database.
		for (int index = 0; index < order.HeroGUIDs.Length; index++)
		{
			Hero hero;
			// Each GUID must resolve through the repository's typed lookup into a Hero, or the
			// order is rejected.
			if (!gameEntityRepositoryService.TryGetValue(order.HeroGUIDs[index], out hero))
			{
				global::Game.LogWarning("Preprocessor failed because the hero#{0} could not be found", order.HeroGUIDs[index]);
				return false;
			}
		}

		return true;
	}

	private bool AddQuestMarkersPreprocessor(OrderAddQuestMarkers order)
	{
		// Check that the GUIDs array is not null and same size as the Bound Targets GUID. We don't check
		// that the souce or target GUID are valid or not because the capture area doesn't use them.
		if (order.MarkerGUIDs == null || order.BoundTargetGUIDs == null || order.MarkerGUIDs.Length != order.BoundTargetGUIDs.Length)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Services, "The Bound Target GUID is not valid");
			return false;
		}

		// Check that the list of empires is not null.
		if (order.EmpireIndexes == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Services, "The empire indexes are null");
			return false;
		}

		// Check that there is a step name to work with.
		if (StaticString.IsNullOrEmpty(order.StepName))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Services, "The step name is empty");
			return false;
		}
		return true;
	}

	private bool AddTradableQuantityPreprocessor(OrderAddTradableQuantity order)
	{
		var tradingManagementService = Services.GetService<ITradingManagementService>();
		// The trading service is asserted rather than checked, so its absence is not reported as a
		// failed order.
		global::Game.AssertNotNull(tradingManagementService);
		Tradable tradable;
		if (!tradingManagementService.TryGetTradableByUID(order.TradableUID, out tradable))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Tradable #{2}", GetType(), order.GetType(), order.TradableUID);
			return false;
		}

		// Only TradableResource quantities may be increased. Other tradables found by UID are
		// rejected.
		if (!(tradable is TradableResource))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot increase quantity of {2}", GetType(), order.GetType(), tradable);
			return false;
		}

		// Reaching the maximum exactly is allowed. For example, quantity 80 plus 30 with a maximum
		// of 100 gives 110 and is rejected, while plus 20 gives 100 and passes.
		if (tradable.Quantity + order.Quantity > tradable.MaximumQuantity)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot increase quantity of {2} by {3}", GetType(), order.GetType(), tradable, order.Quantity);
			return false;
		}

		return true;
	}

	private bool AnswerForceTrucePreprocessor(OrderAnswerForceTruce order)
	{
		global::Game.Assert(order != null);

		// The GUID is checked before the war repository is queried, so an invalid GUID never
		// reaches the lookup.
		if (!order.WarInstanteGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstanteGUID is invalid", GetType(), order.GetType());
			return false;
		}

		var diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();

		WarInstance warInstance;
		// The returned service is used without a null check.
		if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", GetType(), order.GetType(), order.WarInstanteGUID);
			return false;
		}

		// A truce answer needs a ForceTruce pending on the war.
		if (warInstance.ForceTruce == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance has no pending ForceTruce", GetType(), order.GetType());
			return false;
		}

		// The new state must be a valid transition from the truce's current state, as decided by
		// IsTransitionValid.
		if (!warInstance.ForceTruce.IsTransitionValid(order.NewState))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance already has a truce running which cannot go from state '{2}' to '{3}'", GetType(), order.GetType(), warInstance.ForceTruce.CurrentState, order.NewState);
			return false;
		}


		return true;
	}

	private bool ApplyDescriptorPreprocessor(OrderApplyDescriptor order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "The game entity repository cannot be found");
			return false;
		}
		var simulationDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		// The descriptor must exist in the SimulationDescriptor database before any target is
		// examined.
		if (!simulationDatabase.ContainsKey(order.DescriptorName))
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "There is no descriptor named {0} in the database.", order.DescriptorName);
			return false;
		}
		// Each target must be a valid GUID present in the repository. An empty target array
		// passes.
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID target = order.Targets[i];
			if (!target.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "One of the targets has an invalid GUID.");
				return false;
			}
			IGameEntity targetEntity;
			if (!gameEntityRepositoryService.TryGetValue(target, out targetEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The entity could not be found in the repository");
				return false;
			}
			SimulationObject simulationObject = null;
			// A SimulationObjectWrapper is tried first; ISimulationObjectProvider is tried only
			// when the entity is not a wrapper.
			SimulationObjectWrapper simulationObjectWrapper = targetEntity as SimulationObjectWrapper;
			if (simulationObjectWrapper != null)
			{
				simulationObject = simulationObjectWrapper.SimulationObject;
			}
			else
			{
				ISimulationObjectProvider simulationObjectProvider = targetEntity as ISimulationObjectProvider;
				if (simulationObjectProvider != null)
				{
					simulationObject = simulationObjectProvider.SimulationObject;
				}
			}
			// An entity that is neither, or whose simulation object is null, rejects the order.
			if (simulationObject == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The entity#{0} is not a simulation object", target);
				return false;
			}
		}
		return true;
	}

	private bool ApplyNodeEffectPreprocessor(OrderApplyNodeEffect order)
	{
		// Check that the game entity repository service exists.
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "The game entity repository cannot be found");
			return false;
		}

		// Check that the node effect repository service exists.
		var nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();
		if (nodeEffectRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "The node effect repository cannot be found");
			return false;
		}

		// Check that the guid is not null or empty
		if (!order.GUID.IsValid)
		{
			// Generate an ID.
			order.GUID = gameEntityRepositoryService.GenerateGUID();

			// Check that the GUID is not null or empty or invalid.
			if (!order.GUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The GUID generation failed.");
				return false;
			}
		}

		// Check that the node effect definition exists.
		var nodeEffectDefinitionDatabase = Databases.GetDatabase<NodeEffectDefinition>(false);
		// By this point order.GUID is valid, either as supplied or as generated above. The order
		// keeps a generated GUID even if a later check rejects it, so this preprocessor changes
		// the order as well as checking it.
		if (!nodeEffectDefinitionDatabase.ContainsKey(order.DefinitionName))
		{
			Diagnostics.LogError(Diagnostics.Flags.Services, "There is no NodeEffectDefinition named {0} in the database.", order.DefinitionName);
			return false;
		}

		// Check that each targets are game nodes.
		for (int index = 0; index < order.Targets.Length; index++)
		{
			// Check that the GUID is not null or empty or invalid.
			GameEntityGUID guid = order.Targets[index];
			if (!guid.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "One of the targets has an invalid GUID.");
				return false;
			}

			// Check that the repository contains an entry for this GUID.
			GameNode gameNode;
			if (!gameEntityRepositoryService.TryGetValue(guid, out gameNode))
			{
				Diagnostics.LogError(Diagnostics.Flags.Services, "The entity could not be found in the repository or is not a game node.");
				return false;
			}
		}

		return true;
	}

	private bool ApplyQuestEffectPreprocessor(OrderApplyQuestEffect order)
	{
		// Only the GUID and the effect name are checked here; the effect definition found below is
		// not inspected further.
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Services, "The GUID is not valid");
			return false;
		}

		var questEffectDefinitionDatabase = Databases.GetDatabase<QuestEffectDefinition>(false);
		global::Game.AssertNotNull(questEffectDefinitionDatabase);
		QuestEffectDefinition questEffectDefinition = null;

		// The definition is looked up only to confirm it exists in the QuestEffectDefinition
		// database.
		if (!questEffectDefinitionDatabase.TryGetValue(order.EffectName, out questEffectDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Services, "The quest effect named {0} is not in the database.", order.EffectName);
			return false;
		}

		return true;
	}

}
