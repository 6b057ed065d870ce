/// <summary>
/// Battle entity that reports its availability delay from a current time and adds or removes
/// targeters by count.
/// </summary>
public interface ISquadronMatchContender : IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
    double GetDelayBeforeBeingAvailable(double currentTime);

    void AddTargeters(int targetersCount);

    void RemoveTargeters(int targetersCount);
}
