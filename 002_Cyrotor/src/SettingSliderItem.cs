/*
 * Maps a setting's ordered item definitions onto integer slider positions 0 to Length-1, with one
 * step prefab per item laid out in SliderStepsTable. Mouse down, drag and mouse up turn the
 * cursor's horizontal position into a rounded, clamped index through UpdateCurrentValue. The
 * CurrentValue setter moves the cursor widget and refreshes the labels and tooltip only when the
 * index changes. Only mouse up commits the index, after the game setting service's correction, to
 * the registry and the observer. Refresh moves the slider to the lobby value's index or to a
 * fallback.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Manages an AgeControlDalnoLixArea slider, step prefabs table (1 per item definition) and a cursor to display the associated SettingDefinition.
/// </summary>
public class SettingSliderItem : SettingItem
{
	// - Public Fields
	public Transform SliderStepPrefab;
	public AgeControlDalnoLixArea Slider;
	public AgeTransform SliderStepsTable;
	public AgeTransform SliderCursor;
	public AgePrimitiveLabel SliderCursorLabel;
	public AgePrimitiveLabel SelectedSettingItemLabel;
	public AgeTooltip CurrentSettingTooltip;

	// - Private Properties
	private int MinValue { get; set; }
	private int MaxValue { get; set; }
	private int ValuesCount { get; set; }

	// - Private Fields

	private int privateCurrentValue; 
	private int CurrentValue
	{
		get
		{
			return this.privateCurrentValue;
		}
		set
		{
			// Bind sets the backing field to -1, so the first assignment always differs and draws
			// the cursor.
			if (this.privateCurrentValue != value)
			{
				this.privateCurrentValue = value;
				// Slider out of bound check in case settings have changed
				if (ValuesCount > 1)
				{
					// Steps are spread evenly over the table width. With X 10, Width 300 and 4
					// values, the spacing is 100, so index 2 centres the cursor at 210.
					this.SliderCursor.CenterX = this.SliderStepsTable.X + this.privateCurrentValue * (SliderStepsTable.Width / (this.ValuesCount - 1));
				}
				else
				{
					// A single value has no spacing to divide by, so the cursor sits at the
					// table's left edge.
					this.SliderCursor.CenterX = this.SliderStepsTable.X;
				}
				this.SliderCursorLabel.Text = this.privateCurrentValue.ToString();

				// Prepare Title and tooltip Keys
				string itemDefinitionFullName = "Setting" + SettingDefinition.Name + SettingDefinition.ItemDefinitions[privateCurrentValue].Name;

				// Title
				this.SelectedSettingItemLabel.Text = Gui.GetTitle(itemDefinitionFullName);

				// Tooltip
				this.CurrentSettingTooltip.Content = Gui.GetDescription(itemDefinitionFullName);
				this.CurrentSettingTooltip.DirtyTarget = true;
			}
		}
	}

	public override void Bind(GameSettingDefinition settingDefinition, NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		base.Bind(settingDefinition, entry, settingObserver);

		// Set min and max values
		this.MinValue = 0;
		this.MaxValue = this.SettingDefinition.ItemDefinitions.Length - 1;
		this.ValuesCount = this.SettingDefinition.ItemDefinitions.Length;
		// An empty definition would make MaxValue -1.
		Gui.Assert(this.ValuesCount > 0);

		// Draws the option' step slider
		this.SliderStepsTable.ReserveChildren(SettingDefinition.ItemDefinitions.Length, this.SliderStepPrefab, "Item");
		this.SliderStepsTable.RefreshChildrenArray<GameSettingDefinition.ItemDefinition>(this.SettingDefinition.ItemDefinitions, new AgeTransform.RefreshTableItem<GameSettingDefinition.ItemDefinition>(this.RefreshSliderStep));
		
		this.privateCurrentValue = -1;
	}

	// From the SettingItem abstract base.
	// Unbinds the observables and services
	public override void Unbind()
	{
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null)
		{
			return;
		}
		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		GameSettingDefinition.ItemDefinition itemDefinitionByName = this.SettingDefinition.GetItemDefinitionByName(value);
		// Array.IndexOf returns -1 for a null lookup result, which sends control to the fallback
		// branch.
		int itemIndex = Array.IndexOf<GameSettingDefinition.ItemDefinition>(this.SettingDefinition.ItemDefinitions, itemDefinitionByName);
		if (itemIndex >= 0)
		{
			this.CurrentValue = itemIndex;
		}
		else
		{
			if (null != itemDefinitionByName)
			{
				Gui.LogWarning("Could not find the setting value '{0}' in '{1}'", itemDefinitionByName.Name, this.SettingDefinition.Name);
			}
			else {
				Gui.LogWarning("Could not find the setting value '{0}' in '{1}'", value, this.SettingDefinition.Name);
			}
			// The fallback is index 0 unless DefaultName is set. Then the first recommended item
			// wins, or failing that the last item named DefaultName. Example: items [A, B, C] with
			// B recommended and DefaultName C stop at index 1.
			int currentValue = this.MinValue;
			if (!StaticString.IsNullOrEmpty(this.SettingDefinition.DefaultName))
			{
				for (int i = 0; i < this.SettingDefinition.ItemDefinitions.Length; i++)
				{
					if (this.SettingDefinition.ItemDefinitions[i].IsRecommended)
					{
						currentValue = i;
						break;
					}
					if (this.SettingDefinition.ItemDefinitions[i].Name == this.SettingDefinition.DefaultName)
					{
						currentValue = i;
					}
				}
			}
			// The fallback only moves the cursor; it is not sent to the registry or the observer.
			this.CurrentValue = currentValue;
		}
	}

	// - Private Functions

	private void RefreshSliderStep(AgeTransform tableItem, GameSettingDefinition.ItemDefinition settingItemDefinition, int index)
	{
	}

	private float GetRealFloatValue()
	{
		Rect globalPosition = this.Slider.AgeTransform.GetGlobalPosition();
		if (globalPosition.xMax - globalPosition.xMin > 0f)
		{
			// Example: a slider spanning x 100 to 300 with the cursor at 150 and items 0..4 gives
			// fraction 0.25 and value 1.0. A cursor outside the slider gives a value past either
			// end, which UpdateCurrentValue clamps.
			float cursorFraction = (AgeManager.Instance.Cursor.x - globalPosition.xMin) / (globalPosition.xMax - globalPosition.xMin);
			return MinValue + cursorFraction * (this.MaxValue - this.MinValue);
		}
		// A zero-width slider returns 0, which maps to the first item.
		return 0f;
	}

	private void UpdateCurrentValue()
	{
		int	previousValue = this.CurrentValue;
		// Rounding picks the nearest step, and clamping keeps a cursor beyond either end on the
		// first or last item.
		this.CurrentValue = Mathf.Clamp((int)this.GetRealFloatValue().Round(), MinValue, MaxValue);
		if ( previousValue != CurrentValue)
		{
			// The step sound plays only when the index actually changes, so dragging within one
			// step is silent.
			Gui.PlaySound(530430326u);
		}
	}

	private void OnMouseDownCb(GameObject obj = null)
	{
		this.UpdateCurrentValue();
	}

	private void OnDragMovedCb(Vector2 offset)
	{
		this.UpdateCurrentValue();
	}

	private void OnMouseUpCb(GameObject obj = null)
	{
		this.UpdateCurrentValue();
		// Mouse up recomputes the index first, so the committed item matches the final cursor
		// position.
		GameSettingDefinition.ItemDefinition itemDefinitionByName = this.SettingDefinition.ItemDefinitions[this.CurrentValue];
		GameSettingDefinition.ItemDefinition correctedSettingItemIfConstrainedByOthers = this.gameSettingService.Target.GetCorrectedSettingItemIfConstrainedByOthers(this.SettingDefinition, itemDefinitionByName);
		if (correctedSettingItemIfConstrainedByOthers != null && this.settingObserver != null && this.settingObserver.CanModifyGameSettings(this.SettingDefinition))
		{
			if (this.SettingDefinition.SaveInRegistry)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue<StaticString>(this.SettingDefinition.RegistryPath, correctedSettingItemIfConstrainedByOthers.Name);
			}
			this.settingObserver.OnSettingModified(this.SettingDefinition, correctedSettingItemIfConstrainedByOthers);
		}
	}
}
