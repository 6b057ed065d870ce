/// <summary>
/// Exposes a single read-only string, LocalizedName, and no other members.
/// </summary>
public interface ILocalizedNameProvider
{
	string LocalizedName { get; }
}
