/*
 * Service contract that maps a salvo GUID to an integer id through CreateSalvo or GetSalvoId.
 * RemoveSalvo takes that id back, and AddAlteration takes one alteration.
 */
using Cyrotor.Unity.Framework;

public interface IGalaxyEncounterSalvoAlterationService : IService
{
    int CreateSalvo(GameEntityGUID salvoGuid);

    void AddAlteration(GalaxyEncounterSalvoAlteration alteration);

    void RemoveSalvo(int salvoId);

    int GetSalvoId(GameEntityGUID salvoGuid);
}
