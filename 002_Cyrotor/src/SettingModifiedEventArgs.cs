/*
 * Event data that carries one GameSettingDefinition, fixed at construction.
 */
using System;
public class SettingModifiedEventArgs : EventArgs
{
    public SettingModifiedEventArgs(GameSettingDefinition settingDefinition)
    {
        SettingDefinition = settingDefinition;
    }
    public GameSettingDefinition SettingDefinition { get; private set; }
}
