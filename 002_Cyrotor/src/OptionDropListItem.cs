/*
 * Shows an option whose allowed values are a list of strings in a drop list. Load builds labels
 * and tooltips from the item list, Refresh selects the entry matching the current value, and the
 * selection callback writes the chosen item string back and notifies the parent window.
 */
using Cyrotor;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.View;
using System.Collections.Generic;
using UnityEngine;

public class OptionDropListItem : OptionItem
{
	public AgeControlDropList DropList;

	private const int MaxDropListItems = 10;

	private OptionTypeDropListAttribute optionTypeDropListAttribute;

	public override void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		base.Load(option, parent, tab);
		optionTypeDropListAttribute = (base.Option.OptionTypeAttribute as OptionTypeDropListAttribute);
		Gui.AssertNotNull(optionTypeDropListAttribute);
		List<string> labels = new List<string>();
		List<string> tooltips = new List<string>();
		// With no items, one entry shows the current value; Refresh then selects nothing, and the
		// selection callback returns without a change.
		if (optionTypeDropListAttribute.Items.Length == 0)
		{
			labels.Add(option.GetValue().ToString());
			tooltips.Add(option.GetValue().ToString());
		}
		else
		{
			for (int i = 0; i < optionTypeDropListAttribute.Items.Length; i++)
			{
				string itemName = optionTypeDropListAttribute.Items[i];
				if (optionTypeDropListAttribute.Name == "Resolution")
				{
					labels.Add(itemName);
					tooltips.Add(itemName);
				}
				else
				{
					// Other options get localization keys built from the option name and the item,
					// e.g. name Quality and item High give "%QualityHighTitle"; Resolution items
					// are shown as they are.
					labels.Add("%" + optionTypeDropListAttribute.Name + itemName + "Title");
					tooltips.Add("%" + optionTypeDropListAttribute.Name + itemName + "Description");
				}
			}
		}
		DropList.SetLabels(labels);
		DropList.SetTooltips(tooltips);
		if (DropList.PopupMenu.Table.Children != null && DropList.PopupMenu.Table.Children.Count > 0)
		{
			// The popup is sized for at most 10 rows from the first row's height, e.g. 25 items of
			// height 20 give 200.
			int visibleItemCount = Mathf.Min(DropList.LabelTable.Count, MaxDropListItems);
			DropList.PopupMenu.AgeTransform.Height = visibleItemCount * DropList.PopupMenu.Table.Children[0].Height;
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		// There is no break, so if several items match, the last one wins; no match leaves the
		// selection unchanged.
		for (int i = 0; i < optionTypeDropListAttribute.Items.Length; i++)
		{
			if (optionTypeDropListAttribute.Items[i] == Option.GetValue().ToString())
			{
				DropList.SelectedItem = i;
			}
		}
	}

	protected virtual void OnEntrySelectedCb(GameObject obj = null)
	{
		if (optionTypeDropListAttribute.Items.Length == 0)
		{
			return;
		}
		int selectedItem = DropList.SelectedItem;
		if (selectedItem < 0 || selectedItem >= optionTypeDropListAttribute.Items.Length)
		{
			Diagnostics.LogError("The selected entry is out of bounds in {0}", base.Option.PropertyName);
			return;
		}
		Option.Value = optionTypeDropListAttribute.Items[selectedItem];
		parent.OnOptionChanged(Option);
	}
}
