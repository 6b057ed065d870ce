/*
 * Binds a boolean option to a toggle: Refresh copies the option value into the toggle, and the
 * switch callback writes the toggle state back, notifies the parent window and plays a sound.
 */
using Cyrotor.Unity.Options;
using Cyrotor.Unity.View;
using UnityEngine;

public class OptionCheckboxItem : OptionItem
{
	public AgeControlToggle Toggle;

	private OptionTypeToggleAttribute optionTypeToggleAttribute;

	public override void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		base.Load(option, parent, tab);
		optionTypeToggleAttribute = (base.Option.OptionTypeAttribute as OptionTypeToggleAttribute);
		Gui.AssertNotNull(optionTypeToggleAttribute);
	}

	public override void Refresh()
	{
		base.Refresh();
		Toggle.State = Option.GetValue<bool>();
	}

	private void OnSwitchCb(GameObject obj = null)
	{
		Option.Value = Toggle.State;
		parent.OnOptionChanged(Option);
		Gui.PlaySound(2801122287u);
	}
}
