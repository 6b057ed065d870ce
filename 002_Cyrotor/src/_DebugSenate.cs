/*
 * Writes senate debug information to the log: each active law's cancellation cost, which laws each
 * senator's politics could propose along with their costs or failed prerequisite tags, and the
 * recorded political support per turn. Cancellation costs apply the treasury's bonus rules, then
 * convert each cost for the CancelLaw action. FormatCost renders a law's costs with resource
 * symbols when a GUI element exists.
 */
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
	public static void ShowLawCancellationCosts(Senate senate)
	{
		foreach (ActiveLaw activeLaw in senate.ActiveLaws)
		{
			float cancelCost = 0f;
			foreach (ICost lawCost in activeLaw.LawDefinition.Costs)
			{
                float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, activeLaw.LawDefinition, lawCost, null);
                // Each cost is converted before summing, so costs that convert to 10 and 5 give a
                // logged total of 15, which is always labelled EmpirePoint.
                productionCostWithBonus = DepartmentOfTheTreasury.ConvertCostsTo("CancelLaw", lawCost.ResourceName, productionCostWithBonus, senate);
				cancelCost += productionCostWithBonus;
			}
			Diagnostics.Log("[_Debug] '{0}' has a cancel cost of {1} EmpirePoint.", new object[]
			{
				activeLaw,
				cancelCost
			});
		}
	}

	public static void ShowAvailableLaws(Senate senate)
	{
		foreach (Senator senator in senate.Senators)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("{0} -> ", senator.GUID);
			foreach (LawDefinition lawDefinition in senator.Politics.LawDefinitions)
			{
				List<StaticString> failedTags = new List<StaticString>();
				Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senator, lawDefinition, ref failedTags, LawDefinition.Tags.Prerequisite);
				if (failedTags.Count == 0)
				{
					stringBuilder.AppendFormat("{0} {1}", lawDefinition.Name, _DebugSenate.FormatCost(senate, lawDefinition));
				}
				else
				{
					// The Prerequisite tag itself is removed, leaving only the specific failed
					// tags, comma-joined inside parentheses.
					string[] value = failedTags.Where(s => s != LawDefinition.Tags.Prerequisite).Select(x => x.ToString()).ToArray();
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
		foreach (PoliticalSupportHistoryRecord record in senate.PoliticalSupportHistory)
		{
			stringBuilder.AppendFormat("\n[{0}]  ", record.Turn);
			foreach (KeyValuePair<StaticString, float> support in record)
			{
				// The "#.00" format drops a leading zero, so 0.5 prints as ".50" and 12.3 as
				// "12.30".
				stringBuilder.AppendFormat("'{0}' : {1:#.00}, ", support.Key, support.Value);
			}
		}
		Game.Log("[psh] " + stringBuilder, new object[0]);
	}

	private static string FormatCost(Senate senate, LawDefinition lawDefinition)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (ICost lawCost in lawDefinition.Costs)
		{
			float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, lawDefinition, lawCost, null);
			string text = string.Empty;
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(lawCost.ResourceName);
			if (extendedGuiElement != null)
			{
                // Costs are appended with no separator between them: the number, then either the
                // resource's coloured symbol or the raw resource name when no GUI element is
                // registered.
                text = productionCostWithBonus + Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
			}
			else
			{
				text = productionCostWithBonus + (string)lawCost.ResourceName;
			}
			stringBuilder.AppendFormat("{0}", text, lawCost.Instant ? "i" : string.Empty, lawCost.InstantOnCompletion ? "ic" : string.Empty);
		}
		return stringBuilder.ToString();
	}
}
