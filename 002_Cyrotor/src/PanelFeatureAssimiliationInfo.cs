/*
 * Builds a comma-separated list of the faction names behind the target's trait providers, adding a
 * count in parentheses for names that occur more than once. The text goes into one label, and the
 * panel fits to it but stays at least minimumHeight tall. The panel hides when the text is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureAssimiliationInfo : GuiPanelFeature
{
	public AgePrimitiveLabel InfoLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAssimilationInfoProvider assimilationInfoProvider = this.target as IAssimilationInfoProvider;
		if (assimilationInfoProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IAssimilationInfoProvider.", new object[]
			{
				this.target
			});
			return;
		}
		string value = string.Empty;
		// Counts trait providers per localized faction name; the output follows the dictionary's
		// enumeration order.
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		for (int i = 0; i < assimilationInfoProvider.TraitProviders.Length; i++)
		{
			string localizedName = assimilationInfoProvider.TraitProviders[i].Faction.LocalizedName;
			if (!dictionary.ContainsKey(localizedName))
			{
				dictionary.Add(localizedName, 1);
			}
			else
			{
				dictionary[localizedName]++;
			}
		}
		int entryIndex = 0;
		foreach (KeyValuePair<string, int> factionCount in dictionary)
		{
			value += factionCount.Key;
			// Example: providers from factions A, B, A give "A (2), B".
			if (factionCount.Value > 1)
			{
				string text = value;
				value = string.Concat(new object[]
				{
					text,
					" (",
					factionCount.Value,
					")"
				});
			}
			// The separator goes between entries only, never after the last one.
			if (entryIndex < dictionary.Count - 1)
			{
				value += ", ";
			}
			entryIndex++;
		}
		// The text stays empty when the provider has no trait providers.
		if (string.IsNullOrEmpty(value))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.InfoLabel.Text = value;
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
