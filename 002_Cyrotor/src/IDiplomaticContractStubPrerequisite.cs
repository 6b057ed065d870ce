/// <summary>
/// Prerequisite checked between a providing and a receiving empire, with flags and an inverted
/// switch.
/// </summary>
public interface IDiplomaticContractStubPrerequisite
{
	string[] Flags { get; }
	bool Inverted { get; }
	bool Check(Empire empireWhichProvides, Empire empireWhichReceives);
}
