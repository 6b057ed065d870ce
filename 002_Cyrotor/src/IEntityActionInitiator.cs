/*
 * Extends IGameEntity with an integer EmpireIndex and a GetEmpire call that returns an Empire
 * object.
 */
using Cyrotor;

public interface IEntityActionInitiator : IGameEntity
{
    int EmpireIndex { get; }

    Empire GetEmpire();
}
