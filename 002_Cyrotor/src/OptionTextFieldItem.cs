/*
 * Edits a string option in a text field whose maximum length and accepted characters come from the
 * option's textfield attribute. Refresh shows the stored string in the label, losing focus writes
 * the label text back and notifies the parent window, and validating only drops focus.
 */
using Cyrotor.Unity.Options;
using Cyrotor.Unity.View;
using UnityEngine;

public class OptionTextFieldItem : OptionItem
{
	public AgeControlTextField TextField;

	public AgePrimitiveLabel TextFieldLabel;

	private OptionTypeTextfieldAttribute optionTypeTextfieldAttribute;

	public override void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		base.Load(option, parent, tab);
		optionTypeTextfieldAttribute = (base.Option.OptionTypeAttribute as OptionTypeTextfieldAttribute);
		Gui.AssertNotNull(optionTypeTextfieldAttribute);
		TextField.TextMaxLength = optionTypeTextfieldAttribute.MaxLength;
		TextField.ValidChars = optionTypeTextfieldAttribute.ValidChars;
	}

	public override void Refresh()
	{
		base.Refresh();
		TextFieldLabel.Text = Option.GetValue<string>();
	}

	private void OnTextFieldFocusLostCb(GameObject obj = null)
	{
		Option.Value = TextFieldLabel.Text;
		parent.OnOptionChanged(Option);
	}

	private void OnTextFieldValidateCb(GameObject obj = null)
	{
		AgeManager.Instance.FocusedControl = null;
	}
}
