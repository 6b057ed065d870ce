/*
 * Runs AI sync contracts on request from the AI as a pooled job. An execute message names a
 * contract and an object URI. The job resolves the object through the URI service, runs the
 * contract on it with the message's AI instance and flag, then marks the message processed and
 * notifies the sender.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.IO.Sync;
using Cyrotor.Unity.Framework;
using System;
using System.Linq;

public class SyncMessageJob : PoolableMessageJob<SyncMessage>
{
	public SyncMessageJob() { }

	public AISyncContractController SyncContractController { get; set; }

	protected override void ProcessMessage()
	{
		ExecuteSyncContractMessage executeSyncContractMessage = this.MessageHolder.Message as ExecuteSyncContractMessage;
		// Only execute-sync-contract messages are handled; other sync messages are ignored.
		if (executeSyncContractMessage != null)
		{
			executeSyncContractMessage.Process();
			this.ProcessExecuteSyncContractMessage(executeSyncContractMessage);
			// Reached even when the contract id is unknown or no object was found. A URI lookup
			// exception is rethrown instead, which skips these two calls and is logged by the base
			// Run.
			executeSyncContractMessage.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(executeSyncContractMessage);
		}
	}

	private void ProcessExecuteSyncContractMessage(ExecuteSyncContractMessage executeSyncContractMessage)
	{
		SyncContract contract;
		if (this.SyncContractController.TryGetContract(executeSyncContractMessage.ContractId, out contract))
		{
			object obj = null;
			try
			{
				IUriService uriService = Services.GetService<IUriService>();
				// Only the first object the URI resolves to is synchronized.
				obj = uriService.GetObjects(executeSyncContractMessage.Segments).FirstOrDefault<object>();
				if (obj == null)
				{
					Diagnostics.Log("Can't found any object for uri '{0}'.", executeSyncContractMessage.Uri);
					return;
				}
			}
			catch (Exception ex)
			{
				Diagnostics.LogException(ex);
				Diagnostics.LogError("Failed to retrieve object for uri '{0}'.", executeSyncContractMessage.Uri);
				throw;
			}

			try
			{
				// Contract failures are logged and swallowed, so the message is still completed.
				contract.ExecuteSync(obj, executeSyncContractMessage.AIInstance, executeSyncContractMessage.Flag);
			}
			catch (Exception ex)
			{
				Diagnostics.LogException(ex);
				Diagnostics.LogError("Failed to execute contract for '{0}'.", executeSyncContractMessage.Uri);
			}
		}
	}
}
