/*
 * Holds immutable event data giving a contract's new state and that contract's GUID.
 */
using System;

public class DiplomaticContractStateChangeEventArgs : EventArgs
{
	public DiplomaticContractState State { get; private set; }

	public ulong ContractGUID { get; private set; }

	public DiplomaticContractStateChangeEventArgs(DiplomaticContractState state, ulong contractGUID)
	{
		State = state;
		ContractGUID = contractGUID;
	}
}
