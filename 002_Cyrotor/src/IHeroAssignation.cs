/*
 * Describes a game entity a Hero can be assigned to, named by an assignment name and a GUI element
 * name and placed by game node and galaxy position. Both Can methods return a bool along with a
 * FailureInfo out value. Changes to the assigned hero come through the AssignedHeroChanged event
 * and the public OnAssignedHeroChanged method.
 */
using System;
using Cyrotor;

public interface IHeroAssignation : IGameEntity
{
    event EventHandler AssignedHeroChanged;

    StaticString AssignmentName { get; }

    StaticString AssignmentGuiElementName { get; }

    Hero AssignedHero { get; }

    bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo);

    bool CanBeUnassignedFrom(out FailureInfo failureInfo);

    void AssignHero(Hero hero);

    void UnassignHero(Hero hero);

    void BindHeroSimulation(Hero hero);

    void UnbindHeroSimulation(Hero hero);

    void OnAssignedHeroChanged();

    GameNode GetGameNode();

    GalaxyPosition GetGalaxyPosition();
}
