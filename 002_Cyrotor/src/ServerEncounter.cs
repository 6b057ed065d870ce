/*
 * Drives one server-side encounter through a finite state machine whose states run from setup,
 * through waiting for contenders, loading and running the battle (or a simple battle), to
 * reporting and finalizing. Every state is given this object, which supplies the encounter GUID,
 * the server player controller used to post orders, and the encounter controller built by
 * CreateEncounterController. A missing sequence database, a missing sequence and an order ticket
 * that is not processed all go through RaiseError, which logs a warning and posts the Finalize
 * state. The owner calls Update to tick the machine and Dispose to tear down the machine and the
 * controller.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;

public class ServerEncounter : IDisposable
{
	/// <summary>
	/// Name of the sequence looked up in the EncounterSequenceDefinition database; it is shared by
	/// every instance and set once by the static constructor.
	/// </summary>
	public static Cyrotor.StaticString encounterSequenceName;

	private bool disposed;

	private FiniteStateMachine finiteStateMachine;

	static ServerEncounter()
	{
		ServerEncounter.encounterSequenceName = "DefaultSequence";
		// The registry value is assigned last, so it replaces the literal set just above.
		ServerEncounter.encounterSequenceName = Runtime.Registry.GetValue<string>("Gameplay/Encounter/BattleSequenceName");
	}

	public ServerEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
		this.SpeedScaleFactor = 1f;
		
		this.finiteStateMachine = new FiniteStateMachine();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		// Every order sent through PostOrder goes through this controller, fetched by the id
		// "server".
		this.ServerPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Encounter.AssertNotNull(this.ServerPlayerController);
		
		// Setup is registered as the initial state; the other states are entered through
		// PostStateChange, such as the Finalize state that RaiseError posts.
		this.finiteStateMachine.RegisterInitialState(new ServerEncounterState_Setup(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_WaitForContendersState(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_LoadBattle(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_StartBattlePhase(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_RunBattlePhase(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_RunSimpleBattle(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_Report(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_ReportValidated(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_Finalize(this));
		// The initial state is posted only after every state is registered, so any of them can be
		// the target of a later change.
		if (this.finiteStateMachine.InitialStateType != null)
		{
			this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType, new object[0]);
		}
	}

	public GameEntityGUID EncounterGUID { get; private set; }

	public ServerEncounterController EncounterController { get; private set; }

	public PlayerController ServerPlayerController { get; private set; }

	public float SpeedScaleFactor { get; set; }

	/// <summary>
	/// Coroutine: on a missing database or sequence it raises an error and stops with
	/// EncounterController left null; otherwise it builds the controller and then yields the
	/// enumerator returned by CreateEncounterSimulation.
	/// </summary>
	public IEnumerator CreateEncounterController()
	{
		IDatabase<EncounterSequenceDefinition> sequenceDatabase = Databases.GetDatabase<EncounterSequenceDefinition>(false);
		if (sequenceDatabase == null)
		{
			this.RaiseError();
			yield break;
		}
		EncounterSequenceDefinition encounterSequence = null;
		if (!sequenceDatabase.TryGetValue(ServerEncounter.encounterSequenceName, out encounterSequence))
		{
			this.RaiseError();
			yield break;
		}
		this.EncounterController = new ServerEncounterController(this, encounterSequence);
		yield return this.EncounterController.CreateEncounterSimulation();
		yield break;
	}

	/// <summary>
	/// Returns null when the repository has no encounter for this GUID, while a missing repository
	/// service fails the assertion.
	/// </summary>
	public Encounter GetEncounter()
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Encounter.AssertNotNull(encounterRepositoryService);
		Encounter result;
		if (!encounterRepositoryService.TryGetValue(this.EncounterGUID, out result))
		{
			return null;
		}
		return result;
	}

	/// <summary>
	/// Sums the main garrison GUIDs of every group leader, so the id depends on which garrisons
	/// take part and not on group order: garrisons 5 and 7 give 12 either way. Leaders without a
	/// main garrison add nothing, and without an encounter the id falls back to the hash of the
	/// encounter GUID.
	/// </summary>
	public int GetEncounterId()
	{
		Encounter encounter = this.GetEncounter();
		if (encounter == null)
		{
			return this.EncounterGUID.GetHashCode();
		}
		ulong guidSum = 0uL;
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGarrison mainGarrison = encounter.Groups[i].Leader.GetMainGarrison();
			if (mainGarrison != null)
			{
				guidSum += (ulong)mainGarrison.GarrisonGUID;
			}
		}
		return guidSum.GetHashCode();
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	/// <summary>
	/// Aborting jumps straight to Finalize, whatever state is current.
	/// </summary>
	public void RaiseError()
	{
		Encounter.LogWarning("An error has been raised by the encounter. The process is aborted.", new object[0]);
		this.PostStateChange(typeof(ServerEncounterState_Finalize), new object[0]);
	}

	public void RaiseError(string error)
	{
		Encounter.LogWarning("The following error has been raised by the encounter. The process is aborted. {0}", new object[]
		{
			error
		});
		this.PostStateChange(typeof(ServerEncounterState_Finalize), new object[0]);
	}

	/// <summary>
	/// With catchError a ticket handler watches the order, and any response other than Processed
	/// aborts the encounter through RaiseError; without it the order is posted with no follow-up.
	/// </summary>
	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, bool catchError = true)
	{
		if (!catchError)
		{
			this.ServerPlayerController.PostOrder(order);
		}
		else
		{
			Ticket ticket;
			this.ServerPlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderTicketRaised));
		}
	}

	public void Dispose()
	{
		Encounter.Log("Disposing ServerEncounter {0}", new object[]
		{
			this.EncounterGUID
		});
		this.Dispose(true);
	}

	public void Update()
	{
		if (this.finiteStateMachine != null)
		{
			this.finiteStateMachine.Update();
		}
	}

	/// <summary>
	/// The disposed flag makes a second call do nothing. The state machine is cleared and dropped
	/// first, which turns later Update calls into no-ops, and then the encounter controller is
	/// disposed.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			if (this.finiteStateMachine != null)
			{
				this.finiteStateMachine.Clear();
				this.finiteStateMachine = null;
			}
			if (this.EncounterController != null)
			{
				this.EncounterController.Dispose();
				this.EncounterController = null;
			}
			this.disposed = true;
		}
	}

	private void OnOrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			this.RaiseError();
		}
	}
}
