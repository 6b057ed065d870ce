/// <summary>
/// Boolean check between a providing and a receiving empire.
/// </summary>
public interface IDiplomaticRelationPrerequisite
{
	bool Check(Empire empireWhichProvides, Empire empireWhichReceives);
}
