/*
 * Event payload carrying the diplomatic pressure effect whose state changed, settable only through
 * the constructor.
 */
using System;

public class DiplomaticPressureEffectStateChangeEventArgs : EventArgs
{
    public DiplomaticPressureEffectStateChangeEventArgs(DiplomaticPressureEffect diplomaticPressureEffect)
    {
        this.DiplomaticPressureEffect = diplomaticPressureEffect;
    }

    public DiplomaticPressureEffect DiplomaticPressureEffect { get; private set; }
}
