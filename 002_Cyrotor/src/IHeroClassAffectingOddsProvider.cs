/// <summary>
/// Exposes a single AffectedBy string for hero-class odds.
/// </summary>
public interface IHeroClassAffectingOddsProvider
{
    string AffectedBy { get; }
}
