/*
 * Edits a free-text setting. Bind applies configured extra values to the text field's properties
 * through reflection. Refresh copies the lobby string into the field and the label. The lose-focus
 * handler sends the typed text to the observer. An empty entry for a setting marked NotNullOrEmpty
 * is rejected by running Refresh again, which restores the lobby value.
 */
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Manages an AgeControlTextField to input a value for the associated SettingDefinition.
/// </summary>
public class SettingTextFieldItem : SettingItem
{
	// - Public Fields
	public AgeControlTextField TextField;
	public AgePrimitiveLabel SelectedSettingItemLabel;

	// - Private Fields
	private string defaultContent = string.Empty;

	// - Public Virtual Functions

	public override void Bind(GameSettingDefinition settingDefinition, NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		base.Bind(settingDefinition, entry, settingObserver);

		Gui.Assert(this.SettingDefinition.IsEditable);
		if (entry.ExtraValues != null)
		{
			for (int i = 0; i < entry.ExtraValues.Length; i++)
			{
				// Each extra value names a property on the field's runtime type, and unknown names
				// are skipped. String values beginning with '%' are localized first. Int values
				// are set only if they parse, and other property types are ignored.
				PropertyInfo property = this.TextField.GetType().GetProperty(entry.ExtraValues[i].Name);
				if (property != null)
				{
					if (property.PropertyType == typeof(string))
					{
						string text = entry.ExtraValues[i].Value;
						if (text.Length > 0 && text[0] == '%')
						{
							text = Gui.Localize(text);
						}
						property.SetValue(this.TextField, text, null);
					}
					else
					{
						if (property.PropertyType == typeof(int))
						{
							int value;
							if (int.TryParse(entry.ExtraValues[i].Value, out value))
							{
								property.SetValue(this.TextField, value, null);
							}
						}
					}
				}
			}
		}
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null || this.settingObserver == null)
		{
			return;
		}
		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		if (string.IsNullOrEmpty(value))
		{
			return;
		}

		TextField.ReplaceInputText(value);
		SelectedSettingItemLabel.Text = value;
	}

	private void OnTextFieldGainFocusCb(GameObject obj = null)
	{
		// Focusing a field that still shows defaultContent clears it for typing.
		if (this.TextField.Label.Text == this.defaultContent)
		{
			this.TextField.ReplaceInputText(string.Empty);
		}
	}

	private void OnTextFieldLoseFocusCb(GameObject obj = null)
	{
		// Without an observer or modify permission, the typed text is neither committed nor
		// reverted.
		if (this.settingObserver != null && this.settingObserver.CanModifyGameSettings(this.SettingDefinition))
		{
			if (this.SettingDefinition.NotNullOrEmpty && string.IsNullOrEmpty(this.TextField.Label.Text))
			{
				// Do not accept empty string
				Refresh();
			}
			else
			{
				this.settingObserver.OnEditableSettingModified(this.SettingDefinition, this.TextField.Label.Text);
			}
		}
	}

	private void OnTextFieldValidateCb(GameObject obj = null)
	{
		// Validation commits nothing itself; it clears the focused control, and committing happens
		// only in OnTextFieldLoseFocusCb.
		AgeManager.Instance.FocusedControl = null;
	}
}
