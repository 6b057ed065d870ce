/*
 * Defines AI events: AIEvent passes optional parameters on to GameEvent, and the battle-setup
 * event also exposes its encounter as a property.
 */
using Cyrotor.Unity.Event;
using System;

public class AIEvent : GameEvent
{
    public AIEvent()
    {
    }

    public AIEvent(params Object[] parameters) : base(parameters)
    {
    }
}

public class AIEventBattleSetup : AIEvent
{
    public AIEventBattleSetup(Encounter encounter) : base(encounter)
    {
        Encounter = encounter;
    }

    public Encounter Encounter { get; private set; }
}
