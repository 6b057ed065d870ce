/*
 * Narrows the in-game settings panel to the timer settings. The first category row is retitled as
 * time management. After any setting change, a label appears saying changes apply at the next
 * turn. On each refresh, that label is placed 9 units below the scroll view.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System.Linq;
using UnityEngine;

public class InGameTimerSettingsPanel : InGameSettingsPanel
{
	public AgePrimitiveLabel ChangesTakeEffectAtNextTurn;

	public override void Load()
	{
		base.Load();
		InGameSettingCategoryItem inGameSettingCategoryItem = this.InGameSettingCategoriesTable.GetChildren<InGameSettingCategoryItem>(true).FirstOrDefault<InGameSettingCategoryItem>();
		if (inGameSettingCategoryItem != null)
		{
			inGameSettingCategoryItem.Title.Text = "%AdvancedSettingsTimeManagementTitle";
		}
	}

	public override void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem)
	{
		base.OnSettingModified(modifiedSetting, selectedSettingItem);
		// The label is shown after the base call even when the base call rejected the change.
		this.ChangesTakeEffectAtNextTurn.Visible = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.ChangesTakeEffectAtNextTurn.AgeTransform.Y = this.InGameSettingCategoriesScrollView.AgeTransform.Bottom + 9f;
	}
}
