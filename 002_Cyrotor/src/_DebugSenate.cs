using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.Events;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;

public static class _DebugSenate
{
	/// <summary>
	/// Logs, per active law, the sum of its costs after bonus and conversion to the "CancelLaw"
	/// cost.
	/// </summary>
	public static void ShowLawCancellationCosts(Senate senate)
	{
		foreach (ActiveLaw current in senate.ActiveLaws)
		{
			float num = 0f;
			foreach (ICost current2 in current.LawDefinition.Costs)
			{
                // The bonus is applied first and the conversion second; swapping the two steps
                // changes which value gets converted.
                float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, current.LawDefinition, current2, null);
                productionCostWithBonus = DepartmentOfTheTreasury.ConvertCostsTo("CancelLaw", current2.ResourceName, productionCostWithBonus, senate);
				num += productionCostWithBonus;
			}
			Diagnostics.Log("[_Debug] '{0}' has a cancel cost of {1} EmpirePoint.", new object[]
			{
				current,
				num
			});
		}
	}

	/// <summary>
	/// Writes one log line per senator. Laws with all prerequisites met show name and cost; the
	/// others show only their tags in parentheses.
	/// </summary>
	public static void ShowAvailableLaws(Senate senate)
	{
		foreach (Senator current in senate.Senators)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("{0} -> ", current.GUID);
			foreach (LawDefinition current2 in current.Politics.LawDefinitions)
			{
				List<StaticString> list = new List<StaticString>();
				Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(current, current2, ref list, LawDefinition.Tags.Prerequisite);
				// An empty list is treated as all prerequisites met.
				if (list.Count == 0)
				{
					stringBuilder.AppendFormat("{0} {1}", current2.Name, _DebugSenate.FormatCost(senate, current2));
				}
				else
				{
					// The Prerequisite tag itself is left out of the printed list.
					string[] value = list.Where(s => s != LawDefinition.Tags.Prerequisite).Select(x => x.ToString()).ToArray();
					stringBuilder.AppendFormat("({0}) ", string.Join(",", value));
				}
			}
			Diagnostics.Log("[_Debug] {0}", new object[]
			{
				stringBuilder.ToString()
			});
		}
	}

	public static void LogSupportHistory(Senate senate)
	{
		StringBuilder stringBuilder = new StringBuilder("Political Support History");
		foreach (PoliticalSupportHistoryRecord current in senate.PoliticalSupportHistory)
		{
			stringBuilder.AppendFormat("\n[{0}]  ", current.Turn);
			foreach (KeyValuePair<StaticString, float> current2 in current)
			{
				// "#.00" drops the leading zero: 0.5 prints ".50" and 0 prints ".00".
				stringBuilder.AppendFormat("'{0}' : {1:#.00}, ", current2.Key, current2.Value);
			}
		}
		Game.Log("[psh] " + stringBuilder, new object[0]);
	}

	/// <summary>
	/// Each cost becomes its value plus the coloured resource symbol, or the raw resource name when
	/// no GUI element exists.
	/// </summary>
	private static string FormatCost(Senate senate, LawDefinition lawDefinition)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (ICost current in lawDefinition.Costs)
		{
			float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, lawDefinition, current, null);
			string text = string.Empty;
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(current.ResourceName);
			if (extendedGuiElement != null)
			{
                text = productionCostWithBonus + Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
			}
			else
			{
				text = productionCostWithBonus + (string)current.ResourceName;
			}
			stringBuilder.AppendFormat("{0}", text, current.Instant ? "i" : string.Empty, current.InstantOnCompletion ? "ic" : string.Empty);
		}
		return stringBuilder.ToString();
	}
}
