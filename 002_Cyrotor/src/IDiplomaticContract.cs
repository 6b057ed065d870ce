/*
 * Read-only view of a diplomatic contract: its options, the initiating, proposing and receiving
 * empires, its state, a gift flag, and its proposition method.
 */
using System.Collections.ObjectModel;

public interface IDiplomaticContract
{
	ReadOnlyCollection<DiplomaticOption> Options { get; }
	Empire EmpireWhichInitiated { get; }
	Empire EmpireWhichProposes { get; }
	Empire EmpireWhichReceives { get; }
	DiplomaticContractState State { get; }
	bool IsGift { get; }
	DiplomaticContract.PropositionMethod GetPropositionMethod();
}
