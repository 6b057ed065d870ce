/// <summary>
/// Kinds of diplomatic term shown in the GUI: treaty forms, resource and empire-point terms,
/// technologies, star systems, contextual terms, and Unknown last.
/// </summary>
public enum GuiDiplomaticTermType
{
	RelationStateNegotiationTreaty,
	RelationStateDeclarationTreaty,
	StandardNegotiationTreaty,
	StandardDeclarationTreaty,
	Dust,
	EmpirePoint,
	EmpireManpower,
	Strategic,
	Luxury,
	Technology,
	ColonizedStarSystem,
	ContextualExchange,
	ContextualDynamicEffect,
	Unknown
}
