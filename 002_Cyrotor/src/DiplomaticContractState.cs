/// <summary>
/// Diplomatic contract states, where Inactive is the zero and default value.
/// </summary>
public enum DiplomaticContractState
{
	Inactive, 
	Negotiation, 
	Proposed, 
	Signed, 
	Refused, 
	Ignored, 
	AllianceReview, 
	Acknowledged,
	Completed
}
