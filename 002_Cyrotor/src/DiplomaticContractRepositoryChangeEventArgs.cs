/*
 * Holds immutable event data naming a contract repository change action and the GUID of the
 * contract it affects.
 */
using System;

public class DiplomaticContractRepositoryChangeEventArgs : EventArgs
{
	public DiplomaticContractRepositoryChangeAction Action { get; private set; }

	public ulong ContractGUID { get; private set; }

	public DiplomaticContractRepositoryChangeEventArgs(DiplomaticContractRepositoryChangeAction action, ulong contractGUID)
	{
		Action = action;
		ContractGUID = contractGUID;
	}
}
