/// <summary>
/// Empty type with only a parameterless constructor, carrying no data or behaviour.
/// </summary>
public class EmpireDiplomaticRelationOwnershipPrerequisite
{
    public EmpireDiplomaticRelationOwnershipPrerequisite()
    {
    }
}
