/*
 * GameEvent that carries the provider whose localized name changed.
 */
using Cyrotor.Unity.Event;

public class EventLocalizedNameChanged : GameEvent
{
    public EventLocalizedNameChanged(ILocalizedNameProvider provider)
    {
        this.LocalizedNameProvider = provider;
    }

    public ILocalizedNameProvider LocalizedNameProvider { get; private set; }
}
