/// <summary>
/// Exposes an assimilation level and the minor empires acting as trait providers.
/// </summary>
public interface IAssimilationInfoProvider
{
	int Level { get; }

	MinorEmpire[] TraitProviders { get; }
}
