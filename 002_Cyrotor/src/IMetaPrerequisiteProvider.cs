/// <summary>
/// Exposes an array of meta prerequisites through a getter only.
/// </summary>
public interface IMetaPrerequisiteProvider
{
	MetaPrerequisite[] MetaPrerequisites { get; }
}
