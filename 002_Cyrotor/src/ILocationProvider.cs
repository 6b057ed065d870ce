/// <summary>
/// Declares the same LocalizedName member as ILocalizedNameProvider but does not inherit from it.
/// </summary>
public interface ILocationProvider
{
	string LocalizedName { get; }
}
