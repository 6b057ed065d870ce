/*
 * Carries one change of a simulation property on a galaxy encounter entity: the entity, the
 * property name, the value after the change and the size of the change, all set once by the
 * constructor and read-only afterwards.
 */
using System;

using Cyrotor;

public class GalaxyEncounterEntitySimulationPropertyChangedEventArgs : EventArgs
{
    public GalaxyEncounterEntitySimulationPropertyChangedEventArgs(GalaxyEncounterEntity entity, StaticString propertyName, float newValue, float deltaValue)
    {
        this.Entity = entity;
        this.PropertyName = propertyName;
        this.NewValue = newValue;
        this.DeltaValue = deltaValue;
    }

    public GalaxyEncounterEntity Entity
    {
        get;
        private set;
    }

    public StaticString PropertyName
    {
        get;
        private set;
    }

    public float NewValue
    {
        get;
        private set;
    }

    public float DeltaValue
    {
        get;
        private set;
    }
}
