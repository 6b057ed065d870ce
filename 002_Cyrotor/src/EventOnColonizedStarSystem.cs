/*
 * Base for events on a colonized star system, with or without an instigator. Both constructors
 * store the system and the system's node. In order, they also collect a type name for each
 * colonized planet, with every occurrence of "PlanetType" removed: a type string "PlanetTypeX"
 * becomes "X".
 */
using System.Collections.Generic;
using Cyrotor;

public abstract class EventOnColonizedStarSystem : EventOnStarSystemNode
{
    /// <summary>
    /// This list is protected and filled once at construction, one entry per colonized planet, so
    /// it is empty when none are colonized.
    /// </summary>
    protected List<StaticString> planetTypes = new List<StaticString>();

    public EventOnColonizedStarSystem(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, instigator, colonizedStarSystem.Node)
    {
        for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
        {
            this.planetTypes.Add(colonizedStarSystem.PlanetsColonized[i].Planet.Type.ToString().Replace("PlanetType", string.Empty));
        }

        this.ColonizedStarSystem = colonizedStarSystem;
    }

    public EventOnColonizedStarSystem(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem.Node)
    {
        for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
        {
            this.planetTypes.Add(colonizedStarSystem.PlanetsColonized[i].Planet.Type.ToString().Replace("PlanetType", string.Empty));
        }

        this.ColonizedStarSystem = colonizedStarSystem;
    }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
