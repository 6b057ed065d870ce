/*
 * Lets an observer allow or refuse edits to a game setting. It is told when a setting takes a
 * selected item or a freely edited string value.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface ISettingObserver
{
  bool CanModifyGameSettings(GameSettingDefinition setting);

  void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem);

  void OnEditableSettingModified(GameSettingDefinition modifiedSetting, string editedValue);
}
