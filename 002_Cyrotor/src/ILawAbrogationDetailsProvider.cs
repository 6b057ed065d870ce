/// <summary>
/// Reports whether a law can be abrogated, with the abrogation cost as a float and the delay as an
/// int.
/// </summary>
public interface ILawAbrogationDetailsProvider
{
    bool CanBeAbrogated { get; }

    float AbrogationCost { get; }

    int AbrogationDelay { get; }
}
