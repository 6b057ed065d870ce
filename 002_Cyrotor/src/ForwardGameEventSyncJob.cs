/*
 * Runs a game event through its AI sync contract as a pooled, resumable job. Each Run call finds
 * the contract for the event's type or a base type, posts an execute message to the AI module, and
 * on a later call runs the contract once the AI has processed the message. The job pauses until
 * the message is released. DoMemoryTest does the same steps in one blocking call. The contract and
 * message live on the instance and are cleared by ResetForReuse or OnJobFinished.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.IO.Sync;
using Cyrotor.AI.Common.Pooling;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Event;
using System;
using System.Threading;

public class ForwardGameEventSyncJob : IJob, IPoolable
{
	/// <summary>
	/// Cached after the first successful lookup, so later Run calls skip the type walk.
	/// </summary>
	private SyncContract syncContract;
	/// <summary>
	/// One message object is reused across runs and pool lifetimes; its State drives Run.
	/// </summary>
	private ExecuteEventSyncContractMessage executeEventSyncContractMessage = new ExecuteEventSyncContractMessage();

	public ForwardGameEventSyncJob() { }

	public event EventHandler JobFinished;

	public JobScheduler.JobState CurrentJobState { get; set; }

	public GameEvent GameEvent { get; set; }

	public AISyncContractController ContractController { get; set; }

	public ModuleProxy AIModule { get; set; }

	public Action<IPoolable> NeedPoolReleaseCallback { get; set; }

	/// <summary>
	/// Returns Done when no contract exists or the message is released, otherwise Paused so the
	/// scheduler calls it again. Created posts the message, Processed executes the contract and
	/// hands the message back, and any other state just waits.
	/// </summary>
	public JobScheduler.JobState Run()
	{
		Type type = this.GameEvent.GetType();
		if (this.syncContract == null)
		{
			int contractIndex = -1;
			this.syncContract = null;
			// The controller is locked while searching because the job may run on a scheduler
			// thread.
			lock (this.ContractController)
			{
				// Walks up the inheritance chain. Example: if only BaseEvent has a contract, a
				// DerivedEvent lookup fails, then succeeds on BaseEvent in the second pass.
				while (type != null && contractIndex < 0)
				{
					if (this.ContractController.TryGetContract(type, out contractIndex, out this.syncContract))
						break;

					contractIndex = -1;
					type = type.BaseType;
				}
			}
			// No contract means nothing to forward; the job ends without posting any message.
			if (contractIndex < 0 || this.syncContract == null)
				return JobScheduler.JobState.Done;
		}

		if (this.executeEventSyncContractMessage.State == MessageState.Created)
		{
			this.executeEventSyncContractMessage.Init(this.syncContract.GameplayType);
			this.AIModule.PostToAI(this.executeEventSyncContractMessage);
		}
		else if (this.executeEventSyncContractMessage.State == MessageState.Processed)
		{
			// A failing contract is logged only, so the message is still completed and handed
			// back.
			try
			{
				this.syncContract.ExecuteSync(this.GameEvent, this.executeEventSyncContractMessage.AIInstance, SyncContract.SynchronizationTypeFlag.Main);
			}
			catch (Exception)
			{
				Diagnostics.LogError("Failed to execute contract for '{0}'.", this.syncContract.GameplayType);
			}

			this.executeEventSyncContractMessage.Done();
			this.AIModule.OnMessageDone(this.executeEventSyncContractMessage);
		}

		if (this.executeEventSyncContractMessage.State == MessageState.Released)
			return JobScheduler.JobState.Done;

		return JobScheduler.JobState.Paused;
	}

	/// <summary>
	/// Resets the message before the job goes back to the pool, so the next run starts from
	/// Created.
	/// </summary>
	public void OnJobFinished()
	{
		this.executeEventSyncContractMessage.Reset();

		if (this.NeedPoolReleaseCallback != null)
			this.NeedPoolReleaseCallback(this);
	}

	/// <summary>
	/// Does the lookup, post, execute and reset in one synchronous call, spinning until the AI
	/// marks the message processed. Unlike Run, it does not call OnMessageDone and returns itself
	/// to the pool directly.
	/// </summary>
	public void DoMemoryTest()
	{
		Type type = this.GameEvent.GetType();
		int contractIndex = -1;
		this.syncContract = null;
		lock (this.ContractController)
		{
			while (type != null && contractIndex < 0)
			{
				if (this.ContractController.TryGetContract(type, out contractIndex, out this.syncContract))
					break;

				contractIndex = -1;
				type = type.BaseType;
			}
		}

		if (contractIndex < 0 || this.syncContract == null)
			return;

		this.executeEventSyncContractMessage.Init(this.syncContract.GameplayType);
		this.AIModule.PostToAI(this.executeEventSyncContractMessage);

		// Blocks the calling thread, polling every millisecond, with no timeout.
		while (this.executeEventSyncContractMessage.State != MessageState.Processed)
			Thread.Sleep(1);

		// The contract execution is timed as a profiler sample.
		using (new UnityProfilerSample("Sync_Contract_Execute"))
		{
			try
			{
				this.syncContract.ExecuteSync(this.GameEvent, this.executeEventSyncContractMessage.AIInstance, SyncContract.SynchronizationTypeFlag.Main);
			}
			catch (Exception)
			{
				Diagnostics.LogError("Failed to execute contract for '{0}'.", this.syncContract.GameplayType);
			}
		}

		this.executeEventSyncContractMessage.Done();
		this.executeEventSyncContractMessage.Reset();

		if (this.NeedPoolReleaseCallback != null)
			this.NeedPoolReleaseCallback(this);
	}

	/// <summary>
	/// Clears the cached contract so a reused job looks it up again for its new event.
	/// </summary>
	public void ResetForReuse()
	{
		this.executeEventSyncContractMessage.Reset();
		this.syncContract = null;
	}
}
