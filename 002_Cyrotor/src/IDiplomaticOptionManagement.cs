/*
 * Mutates an option's terms by change or by index removal, and applies its terms to a contract.
 */
using Cyrotor.AI.Common.DataStructure;

public interface IDiplomaticOptionManagement
{
	void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange);
	void RemoveTermAt(int index);
	void ApplyTerms(IDiplomaticContract diplomaticContract);
}
