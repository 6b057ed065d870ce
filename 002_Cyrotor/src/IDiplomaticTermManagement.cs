/*
 * Exposes a gift pressure value and applies a term's effects for a given contract and option.
 */
using Cyrotor.AI.Common.DataStructure;

public interface IDiplomaticTermManagement
{
	float PressureEffectAsGift { get; }
	void ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption);
}
