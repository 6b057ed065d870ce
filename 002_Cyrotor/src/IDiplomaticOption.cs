/*
 * Read-only option holding diplomatic terms and a proposition method.
 */
using System.Collections.ObjectModel;

public interface IDiplomaticOption
{
	ReadOnlyCollection<DiplomaticTerm> Terms { get; }
	DiplomaticTerm.PropositionMethod GetPropositionMethod();
}
