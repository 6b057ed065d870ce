/*
 * Handles action messages taken from the AI on a pooled job. Only encounter messages are acted on.
 * They are marked processed, applied to the matching encounter through the encounter repository
 * service, and reported back to the sending module. Messages of other kinds are dropped, and order
 * messages only log a warning.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Framework;

public class OrderJob : PoolableMessageJob<ActionMessage>
{
	public OrderJob() { }

	public OrderProcessors OrderProcessor { get; set; }

	protected override void ProcessMessage()
	{
		// Order messages are expected to be handled elsewhere; this only warns and does not stop
		// the encounter check below.
		BaseOrderMessage baseOrderMessage = this.MessageHolder.Message as BaseOrderMessage;
		if (baseOrderMessage != null)
			Diagnostics.LogWarning("Invalid order message. Should have been processed by Repository");

		EncounterMessage encounterMessage = this.MessageHolder.Message as EncounterMessage;
		if (encounterMessage != null)
		{
			// The message is moved to its processing state before being applied, and the sender is
			// told after the changes are made.
			encounterMessage.Process();
			this.ProcessEncounterMessage(encounterMessage);
			this.MessageHolder.Sender.OnMessageProcessed(encounterMessage);
		}
	}

	/// <summary>
	/// Returns without changes when the repository service is absent or the encounter GUID is
	/// unknown. The two message kinds are checked separately, each with its own type test.
	/// </summary>
	private void ProcessEncounterMessage(EncounterMessage encounterMessage)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
			return;

		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(encounterMessage.EncounterGuid, out encounter))
			return;

		EncounterGroup encounterGroup = encounter.GetGroupByEmpireIndex(encounterMessage.EmpireIndex);
		ChangeEncounterPlayMessage changeEncounterPlayMessage = encounterMessage as ChangeEncounterPlayMessage;
		// A play change applies only to non-simple encounters that are still in Setup; in any
		// other state it logs a warning and does nothing.
		if (changeEncounterPlayMessage != null && !encounter.IsSimpleEncounter)
		{
			if (encounter.State == EncounterState.Setup)
			{
				// The distribution method and the setup play are set locally first. Then a
				// contenders-mode order (Retreat if the message asks to retreat, else Auto) is
				// posted through the group leader empire's AI controller.
				encounterGroup.Setup.SetShipDistributionMethod(EncounterGroupSetup.ShipsDistributionMethod.BestRanges);
				encounterGroup.SetSetupPlay(changeEncounterPlayMessage.PlayDefinitionName);
				OrderSetEncounterContendersMode order = new OrderSetEncounterContendersMode(encounter.GUID, encounterGroup.Index, encounterGroup.Leader.Empire.Index, changeEncounterPlayMessage.Retreat ? EncounterMode.Retreat : EncounterMode.Auto);
				encounterGroup.Leader.Empire.PlayerControllers.AI.PostOrder(order);
			}
			else
				Diagnostics.LogWarning("Processed an ChangeEncounterPlayMessage for encounter {0}, whose state is {1} instead of {2}!", new object[] { encounter.GUID, encounter.State.ToString(), EncounterState.Setup.ToString() });
		}

		ChangeEncounterGarrisonInvolvedMessage changeEncounterGarrisonInvolvedMessage = encounterMessage as ChangeEncounterGarrisonInvolvedMessage;
		// Garrison involvement is applied with no check on the encounter state or the simple flag.
		if (changeEncounterGarrisonInvolvedMessage != null)
		{
			EncounterContenderSetup contenderSetup = encounterGroup.Setup.GetContenderSetupByContenderIndex(changeEncounterGarrisonInvolvedMessage.ContenderIndex);
			EncounterGarrisonSetup garrisonSetup = contenderSetup.GetGarrisonSetupByGUID(changeEncounterGarrisonInvolvedMessage.GarrisonGuid);
			contenderSetup.InvolveGarrisonInEncounter(encounter, garrisonSetup, changeEncounterGarrisonInvolvedMessage.IsInvolved);
		}
	}
}
