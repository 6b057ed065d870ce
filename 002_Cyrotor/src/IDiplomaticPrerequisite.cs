/// <summary>
/// Prerequisite checked against a contract, an option and both empires, with flags and an inverted
/// switch.
/// </summary>
public interface IDiplomaticPrerequisite
{
	string[] Flags { get; }
	bool Inverted { get; }
	bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives);
}
