using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;


/// <summary>
/// Lists the score modifiers acting on the target politics, each with the longest remaining turn
/// count found among the system's populations. The cell height grows to fit the list.
/// </summary>
public class GuiTableCellActivePoliticsInfo : GuiTableCell
	{
		public AgePrimitiveLabel Title;

		public AgeTransform MainContentTable;

		public Transform ModifierLinePrefab;

		public AgeTransform ModifiersTable;

		private IDatabase<PopulationEventDefinition> populationEventDefinitionDatabase;

		public override void Refresh()
		{
			base.Refresh();
			GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = this.data as GuiPoliticsInfoByPopulation;
			if (this.property != null && guiPoliticsInfoByPopulation != null)
			{
				GuiPolitics targetGuiPolitics = guiPoliticsInfoByPopulation.TargetGuiPolitics;
				this.Title.TintColor = targetGuiPolitics.Color;
				this.Title.Text = string.Format("{0} {1}", targetGuiPolitics.SymbolString, Gui.Localize("%StarSystemPopulationModalWindowEventsTitle"));
				List<PopulationActivePolitics.ScoreModifier> list = new List<PopulationActivePolitics.ScoreModifier>();
				if (targetGuiPolitics.PopulationActivePolitics != null)
				{
					foreach (KeyValuePair<StaticString, PopulationActivePolitics.ScoreModifier> scoreModifier in targetGuiPolitics.PopulationActivePolitics.ScoreModifiers)
					{
						// Modifiers with an empty key are skipped. A modifier is kept unless its
						// key names a political event tied to a different politics. Keys that are
						// not in the database are kept.
						if (!string.IsNullOrEmpty(scoreModifier.Key))
						{
							bool isModifierKept = true;
							PopulationEventDefinition populationEventDefinition;
							if (this.populationEventDefinitionDatabase.TryGetValue(scoreModifier.Key, out populationEventDefinition))
							{
							    PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
							    if (populationPoliticalEventDefinition != null && populationPoliticalEventDefinition.PoliticsDefinition != null && populationPoliticalEventDefinition.PoliticsDefinition.Name != targetGuiPolitics.Name)
								{
									isModifierKept = false;
								}
							}
							if (isModifierKept)
							{
								list.Add(scoreModifier.Value);
							}
						}
					}
				}
				this.ModifiersTable.ReserveChildren(list.Count, this.ModifierLinePrefab, "ModifierLine");
				this.ModifiersTable.RefreshChildrenIList(list, new AgeTransform.RefreshTableItem<PopulationActivePolitics.ScoreModifier>(this.RefreshModifierLine));
				this.ModifiersTable.ArrangeChildren();
				this.MainContentTable.ArrangeChildren();
				// Cell height follows the arranged content so that long modifier lists are not
				// clipped.
				base.AgeTransform.Height = this.MainContentTable.Height;
			}
		}

		public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
		{
			base.Bind(columnInfo, data, interactive);
			this.populationEventDefinitionDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
		}

		public override void Unbind()
		{
			this.Title.Text = string.Empty;
			this.Tooltip.ReleaseData();
			this.ModifiersTable.DestroyAllChildren();
			base.Unbind();
		}

		/// <summary>
		/// Sorts by Support. This reads this.data rather than the argument, which works because
		/// base.Bind stores data before calling SetComparable.
		/// </summary>
		public override void SetComparable(object data)
		{
			GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = this.data as GuiPoliticsInfoByPopulation;
			if (guiPoliticsInfoByPopulation != null)
			{
				base.Comparable = guiPoliticsInfoByPopulation.Support;
			}
		}

		private void RefreshModifierLine(AgeTransform tableItem, PopulationActivePolitics.ScoreModifier scoreModifier, int index)
		{
			AgePrimitiveLabel component = tableItem.GetComponent<AgePrimitiveLabel>();
			if (component != null)
			{
				component.Text = string.Empty;
				// For flat population modifiers, the name is the category prefix followed by a
				// population id. Only non-standard populations get the dedicated title; the others
				// fall through to the generic lookup below.
				if (scoreModifier.Category == PopulationStarSystem.ReadOnlyPoliticsScoreModifierCategory)
				{
					string populationId = ((string)scoreModifier.Name).Substring(((string)PopulationStarSystem.ReadOnlyPoliticsScoreModifierCategory).Length);
					GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationId);
					if (!guiPopulationDefinition.Definition.IsStandard)
					{
						component.Text = Gui.Localize("%PopulationPoliticalFlatGenericTitle", guiPopulationDefinition.GetFullTitle(false, true));
					}
				}
				// Fallback title: the GuiElement title if one is registered, otherwise the
				// localization key "%" + name + "Title".
				if (string.IsNullOrEmpty(component.Text))
				{
					GuiElement guiElement = Gui.GetGuiElement(scoreModifier.Name);
					if (guiElement != null)
					{
						component.Text = Gui.Localize(guiElement.Title);
					}
					else
					{
						component.Text = Gui.Localize("%" + (string)scoreModifier.Name + "Title");
					}
				}
				GuiPoliticsInfoByPopulation guiPoliticsInfoByPopulation = this.data as GuiPoliticsInfoByPopulation;
				// Takes the largest RemainingTurns among matching modifiers with a positive
				// Duration. Example: remaining 3 and 5 gives " (5[turn])". If nothing matches, no
				// turn count is appended.
				float maxRemainingTurns = 0f;
				for (int i = 0; i < guiPoliticsInfoByPopulation.SystemPopulations.Count; i++)
				{
					for (int j = 0; j < guiPoliticsInfoByPopulation.SystemPopulations[i].ActivePopulationEventModifiers.Count; j++)
					{
						PopulationEventModifier populationEventModifier = guiPoliticsInfoByPopulation.SystemPopulations[i].ActivePopulationEventModifiers[j];
						if (populationEventModifier != null && populationEventModifier.Definition.Name == scoreModifier.Name)
						{
							if (populationEventModifier.RemainingTurns > maxRemainingTurns && populationEventModifier.Duration > 0)
							{
								maxRemainingTurns = populationEventModifier.RemainingTurns;
							}
						}
					}
				}
				if (maxRemainingTurns > 0f)
				{
					component.Text += string.Format(" ({0}[turn])", maxRemainingTurns.ToString());
				}
			}
		}
	}
