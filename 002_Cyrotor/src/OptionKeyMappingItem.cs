/*
 * Edits one input action's key binding through a primary and a secondary key field. Gaining focus
 * clears a field. Losing focus compares the field's combination with the stored binding, and when
 * it has changed, looks for another option on the same tab already using it. On a clash the user
 * confirms in a message box; otherwise the change applies at once. The confirmation handler
 * removes the key from the clashing option, stores the new binding and notifies the parent window,
 * using fields filled at focus loss because confirmation may come later.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.View;
using UnityEngine;

public class OptionKeyMappingItem : OptionItem
{
	public AgeControlKeyBindingField PrimaryKeyBindingField;

	public AgeControlKeyBindingField SecondaryKeyBindingField;

	private OptionTypeKeyMappingAttribute optionTypeKeyMappingAttribute;

	private WeakReference<IInputService> inputService;

	private StaticString inputAction;

	/// <summary>
	/// Both slots of the binding about to be saved are seeded from the current binding on each
	/// focus loss, so the slot that is not edited keeps its value.
	/// </summary>
	private KeyCombination newPrimaryKeyCombination;

	private KeyCombination newSecondaryKeyCombination;

	/// <summary>
	/// The other option on this tab that holds the new key, or null; the confirmation handler reads
	/// it.
	/// </summary>
	private Option optionWithKeyAlreadyBinded;

	public override void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		base.Load(option, parent, tab);
		optionTypeKeyMappingAttribute = (base.Option.OptionTypeAttribute as OptionTypeKeyMappingAttribute);
		Gui.AssertNotNull(optionTypeKeyMappingAttribute);
		inputService = Services.GetServiceWeakRef<IInputService>();
		Gui.AssertNotNull(inputService);
		InputBinding inputBinding = (InputBinding)Option.GetValue();
		if (inputBinding == null)
		{
			Gui.LogError("No input binding found for action '{0}'", Option.OptionTypeAttribute.Name);
			base.AgeTransform.Visible = false;
		}
		else
		{
			// This action is reused when building every new binding; if the binding is null, the
			// row is hidden and never refreshed here.
			inputAction = inputBinding.InputAction;
			Refresh();
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		InputBinding inputBinding = (InputBinding)Option.GetValue();
		if (inputBinding == null)
		{
			Gui.LogError("No input binding found for action '{0}'", Option.OptionTypeAttribute.Name);
			base.AgeTransform.Visible = false;
		}
		else
		{
			PrimaryKeyBindingField.KeyCombination = inputBinding.PrimaryKeyCombination;
			SecondaryKeyBindingField.KeyCombination = inputBinding.SecondaryKeyCombination;
		}
	}

	private void OnGainFocusCb(GameObject keyBindingFieldGameObject)
	{
		AgeControlKeyBindingField component = keyBindingFieldGameObject.GetComponent<AgeControlKeyBindingField>();
		if (component != null)
		{
			// The field shows None while it waits; if it still holds None when focus is lost and
			// neither slot was None, None is stored for that slot.
			component.KeyCombination = KeyCombination.None;
		}
	}

	private void OnLoseFocusCb(GameObject keyBindingFieldGameObject)
	{
		InputBinding inputBinding = (InputBinding)Option.GetValue();
		newPrimaryKeyCombination = inputBinding.PrimaryKeyCombination;
		newSecondaryKeyCombination = inputBinding.SecondaryKeyCombination;
		optionWithKeyAlreadyBinded = null;
		AgeControlKeyBindingField component = keyBindingFieldGameObject.GetComponent<AgeControlKeyBindingField>();
		if (component == PrimaryKeyBindingField)
		{
			// Values equal to either current slot are ignored, so re-entering the same key, or
			// putting the secondary key into the primary field, changes nothing.
			if (!PrimaryKeyBindingField.KeyCombination.Equals(inputBinding.PrimaryKeyCombination) && !PrimaryKeyBindingField.KeyCombination.Equals(inputBinding.SecondaryKeyCombination))
			{
				newPrimaryKeyCombination = PrimaryKeyBindingField.KeyCombination;
				// The clash check is skipped when this action accepts multiple keys or the key is
				// None.
				if (!optionTypeKeyMappingAttribute.AcceptsMultipleKeys && !newPrimaryKeyCombination.Equals(KeyCombination.None))
				{
					optionWithKeyAlreadyBinded = GetOptionWithAlreadyBindedKey(newPrimaryKeyCombination);
					if (optionWithKeyAlreadyBinded != null)
					{
						string message = Gui.Localize("%OptionBindingAlreadyBindedConfirmation", Gui.HighlightText(Gui.Localize("%Option" + optionWithKeyAlreadyBinded.OptionTypeAttribute.Name + "Title")));
						Gui.GuiService.ShowMessage(message, MessageBoxType.IMPORTANT, OnChangeOptionValueConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
					}
					else
					{
						// With no clash, the change is applied at once by calling the handler with
						// Ok.
						OnChangeOptionValueConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
					}
				}
				else
				{
					OnChangeOptionValueConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
				}
			}
		}
		else if (component == SecondaryKeyBindingField && !SecondaryKeyBindingField.KeyCombination.Equals(inputBinding.PrimaryKeyCombination) && !SecondaryKeyBindingField.KeyCombination.Equals(inputBinding.SecondaryKeyCombination))
		{
			newSecondaryKeyCombination = SecondaryKeyBindingField.KeyCombination;
			if (!optionTypeKeyMappingAttribute.AcceptsMultipleKeys && !newSecondaryKeyCombination.Equals(KeyCombination.None))
			{
				optionWithKeyAlreadyBinded = GetOptionWithAlreadyBindedKey(newSecondaryKeyCombination);
				if (optionWithKeyAlreadyBinded != null)
				{
					string message = Gui.Localize("%OptionBindingAlreadyBindedConfirmation", Gui.HighlightText(Gui.Localize("%Option" + optionWithKeyAlreadyBinded.OptionTypeAttribute.Name + "Title")));
					Gui.GuiService.ShowMessage(message, MessageBoxType.IMPORTANT, OnChangeOptionValueConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
				}
				else
				{
					OnChangeOptionValueConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
				}
			}
			else
			{
				OnChangeOptionValueConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
			}
		}
		// Reloads both fields from the stored binding: an ignored entry is reverted, and while the
		// message box is open the old keys show until confirmation.
		Refresh();
	}

	/// <summary>
	/// Scans only this tab. It skips options whose constraint is Invalid or NotVisible and those
	/// accepting multiple keys, and returns the first match. The caller's own option cannot match,
	/// since the key already differs from both of its slots. Options without a binding fail the
	/// null check before their attribute is read.
	/// </summary>
	private Option GetOptionWithAlreadyBindedKey(KeyCombination keyCombination)
	{
		for (int i = 0; i < tab.Options.Length; i++)
		{
			if (tab.Options[i].Constrained)
			{
				OptionTypeConstrainedResult optionTypeConstrainedResult = tab.Options[i].CheckConstraint();
				if (optionTypeConstrainedResult == OptionTypeConstrainedResult.Invalid || optionTypeConstrainedResult == OptionTypeConstrainedResult.NotVisible)
				{
					continue;
				}
			}
			OptionTypeKeyMappingAttribute optionTypeKeyMappingAttribute = tab.Options[i].OptionTypeAttribute as OptionTypeKeyMappingAttribute;
			InputBinding inputBinding = tab.Options[i].Value as InputBinding;
			if (inputBinding != null && !optionTypeKeyMappingAttribute.AcceptsMultipleKeys && (inputBinding.PrimaryKeyCombination.Equals(keyCombination) || inputBinding.SecondaryKeyCombination.Equals(keyCombination)))
			{
				return tab.Options[i];
			}
		}
		return null;
	}

	private void OnChangeOptionValueConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			if (optionWithKeyAlreadyBinded != null)
			{
				InputBinding inputBinding = optionWithKeyAlreadyBinded.Value as InputBinding;
				// Each slot of the other option holding either new key is cleared, and both slots
				// can be cleared. The second check reads the updated binding, so a cleared primary
				// stays cleared.
				if (inputBinding.PrimaryKeyCombination.Equals(newPrimaryKeyCombination) || inputBinding.PrimaryKeyCombination.Equals(newSecondaryKeyCombination))
				{
					inputBinding = new InputBinding(inputBinding.InputAction, KeyCombination.None, inputBinding.SecondaryKeyCombination);
					optionWithKeyAlreadyBinded.Value = inputBinding;
				}
				if (inputBinding.SecondaryKeyCombination.Equals(newPrimaryKeyCombination) || inputBinding.SecondaryKeyCombination.Equals(newSecondaryKeyCombination))
				{
					optionWithKeyAlreadyBinded.Value = new InputBinding(inputBinding.InputAction, inputBinding.PrimaryKeyCombination, KeyCombination.None);
				}
			}
			Option.Value = new InputBinding(inputAction, newPrimaryKeyCombination, newSecondaryKeyCombination);
			parent.OnOptionChanged(Option);
		}
		// Runs after Ok and Cancel alike.
		PrimaryKeyBindingField.MouseLeave(Vector2.zero);
		SecondaryKeyBindingField.MouseLeave(Vector2.zero);
		Gui.PlaySound(1966355600u);
	}

	private void OnValidateCb(GameObject keyBindingFieldGameObject)
	{
		AgeManager.Instance.FocusedControl = null;
	}
}
