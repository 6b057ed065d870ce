/*
 * Makes the toggles found under TogglesTable act as a single-choice group. Load collects them and
 * routes each toggle's switch callback to OnToggleSwitchCb. That callback finds the clicked
 * toggle's index and assigns CurrentSelection, then forwards the index to OnSwitchObject through
 * SendMessage. The setter turns on only the selected toggle and moves the indented line's marker
 * under it. Selection changes affect the toggles only after Load has run.
 */
using Cyrotor;
using UnityEngine;

public class GuiRadioGroup : GuiBehaviour
{
	private int currentSelection;
	private AgeControlToggle[] togglesArray;

	public AgeTransform TogglesTable;
	public AgePrimitiveLineIndented LineIndented;
	public GameObject OnSwitchObject;
	public string OnSwitchMethod = string.Empty;

	public int CurrentSelection
	{
		get
		{ 
			return currentSelection;
		}

		set
		{
			currentSelection = value;

			// Before Load or after Unload only the index is stored, and the toggles and line are
			// left untouched.
			if (togglesArray == null)
			{
				return;
			}

			for (int i = 0; i < togglesArray.Length; i++)
			{
				togglesArray[i].State = (i == currentSelection);
			}

			if (LineIndented != null && CurrentSelection >= 0)
			{
				Rect rect = togglesArray[CurrentSelection].AgeTransform.GetGlobalPosition();
				// Converts the toggle's horizontal centre into a ratio along the line. For
				// example, a centre at 150 on a line at x 100 with width 200 gives 0.25.
				float value_i = rect.x + 0.5f * rect.width;
				Rect lirect = LineIndented.AgeTransform.GetGlobalPosition();
				float value_f = (value_i - lirect.x) / lirect.width;
				AgeModifierSet rootMS = LineIndented.AgeTransform.AgeFirstModifierSet;
				if (rootMS == null)
				{
					LineIndented.Ratio = value_f;
				}
				else
				{
					for (int msi = 0; msi < rootMS.ModifierItems.Length; msi++)
					{
						AgeModifierItem modifierItem;
						if (rootMS.TryGetModifierItem("AgePrimitiveLineIndented", "Ratio", out modifierItem))
						{
							// A setter jumps straight to the new ratio, while an interpolator
							// animates from the current ratio to it.
							if (modifierItem.ModifierMode == AgeModifierMode.Setter)
							{
								modifierItem.SetValue(0, value_f);
								modifierItem.SetTargetValue(value_f);
							}
							else if (modifierItem.ModifierMode == AgeModifierMode.Interpolator)
							{
								modifierItem.SetValue(0, LineIndented.Ratio);
								modifierItem.SetValue(1, value_f);
								modifierItem.StartAnimation();
							}
						}
						else
						{
							LineIndented.Ratio = value_f;
						}
					}
				}
			}
		}
	}

	public AgeControlToggle CurrentToggle
	{
		get
		{
			if (0 <= CurrentSelection && CurrentSelection < togglesArray.Length)
				return togglesArray[CurrentSelection];
			return null;
		}
	}

	public void Load()
	{
		togglesArray = TogglesTable.GetComponentsInChildren<AgeControlToggle>();
		CurrentSelection = -1;

		for (int i = 0; i < togglesArray.Length; i++)
		{
			togglesArray[i].OnSwitchObject = gameObject;
			togglesArray[i].OnSwitchMethod = "OnToggleSwitchCb";
		}
	}

	public void Unload()
	{
		CurrentSelection = -1;
		togglesArray = null;
	}

	public void OnToggleSwitchCb(GameObject obj)
	{
		AgeControlToggle age_c_t = obj.GetComponent<AgeControlToggle>();

		for (int i = 0; i < togglesArray.Length; i++)
		{
			if (togglesArray[i] == age_c_t)
			{
				CurrentSelection = i;
			}
		}

		if (OnSwitchObject != null && !string.IsNullOrEmpty(OnSwitchMethod))
		{
			OnSwitchObject.SendMessage(OnSwitchMethod, CurrentSelection);
		}

		Gui.PlaySound(3380144611u);
	}
}
