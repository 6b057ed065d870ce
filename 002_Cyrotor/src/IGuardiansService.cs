/*
 * Service contract for guardian populations. It registers a count, unregisters, reports whether a
 * MajorEmpire is at war with the guardians, and updates diplomacy descriptors.
 */
using Cyrotor.Unity.Framework;

public interface IGuardiansService : IService
{
    void RegisterNewGuardianPopulation(int count);
    
    void UnregisterGuardianPopulation();

    bool IsAtWarWithGuardians(MajorEmpire empire);
    
    /// <summary>
    /// There are four update overloads: per empire with or without an explicit war flag, and per
    /// population with either a flag or a MajorEmpire.
    /// </summary>
    void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire, bool isAtWar);
    
    void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire);
    
    void UpdateGuardiansDiplomacyDescriptor(Population population, bool isAtWar);
    
    void UpdateGuardiansDiplomacyDescriptor(Population population, MajorEmpire majorEmpire);
}
