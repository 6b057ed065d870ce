/// <summary>
/// Byte-sized choice of which empire pays a diplomatic cost: proposer, provider or receiver.
/// </summary>
public enum DiplomaticCostResponsible : byte
{
	EmpireWhichProposes, 
	EmpireWhichProvides, 
	EmpireWhichReceives
}
