/*
 * Event payload for a diplomatic ability being added to or removed from one empire's relation with
 * another empire. All four values are set in the constructor and have private setters, so they do
 * not change after construction.
 */
using System;

public class DiplomaticAbilityChangeEventArgs : EventArgs
{
    public enum ChangeAction
    {
        Add,
        Remove,
    }

    public DiplomaticAbilityChangeEventArgs(Empire empire, Empire empireWithWhichTheAbilityChanged, DiplomaticAbilityDefinition diplomaticAbilityDefinition, ChangeAction action)
    {
        this.Empire = empire;
        this.EmpireWithWhichTheAbilityChanged = empireWithWhichTheAbilityChanged;
        this.DiplomaticAbilityDefinition = diplomaticAbilityDefinition;
        this.Action = action;
    }

    public Empire Empire { get; private set; }

    public Empire EmpireWithWhichTheAbilityChanged { get; private set; }

    public DiplomaticAbilityDefinition DiplomaticAbilityDefinition { get; private set; }

    public ChangeAction Action { get; private set; }
}
