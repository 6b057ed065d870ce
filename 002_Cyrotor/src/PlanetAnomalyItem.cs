/*
 * Shows a planet anomaly's icon and title in the anomaly's color with description tooltips. An
 * optional hint button lists the unmet prerequisites of the anomaly's reduction. Each visual part
 * is optional and is skipped when null.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlanetAnomalyItem : GuiIconAndTitle
{

	public void Bind(AnomalyDefinition anomalyDefinition, Planet planet, IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase, List<FailureInfo> failureInfos, GuiValueController valueController = null)
	{
		base.Bind(valueController);
		this.GuiAnomaly = Gui.GuiWrapperProviderService.GetGuiAnomaly(anomalyDefinition.Name);
		if (this.Icon != null)
		{
			this.Icon.TintColor = this.GuiAnomaly.Color;
			if (this.Icon.AgeTransform.AgeTooltip != null)
			{
				this.Icon.AgeTransform.AgeTooltip.Content = Gui.GetDescription((StaticString)this.GuiAnomaly.SubCategory);
			}
		}
		if (this.Title != null)
		{
			this.Title.TintColor = this.GuiAnomaly.Color;
			this.Title.Text = this.GuiAnomaly.Title;
			if (this.Title.AgeTransform.AgeTooltip != null)
			{
				this.Title.AgeTransform.AgeTooltip.Content = Gui.GetDescription((StaticString)this.GuiAnomaly.SubCategory);
			}
		}
		if (this.Tooltip != null)
		{
			this.Tooltip.Class = this.GuiAnomaly.TooltipClass;
			this.Tooltip.Target = this.GuiAnomaly;
			this.Tooltip.Context = planet;
			// The tooltip's data comes from its class, its target and the planet context, and its
			// content is left empty.
			this.Tooltip.Content = string.Empty;
		}
		if (this.HintButton != null)
		{
			// Failures are only computed for a colonized planet when a list and a database are
			// given. Otherwise the caller's list is formatted as passed, which may be null.
			if (failureInfos != null && planet != null && planet.ColonizedPlanet != null && anomalyReductionDefinitionDatabase != null)
			{
				foreach (AnomalyReductionDefinition anomalyReductionDefinition in anomalyReductionDefinitionDatabase)
				{
					// The first reduction whose source anomaly matches is used. Each of its
					// prerequisites that fails the check with the Discard flag is added to the
					// cleared list.
					if (!((StaticString)anomalyReductionDefinition.SourceAnomalyReference != anomalyDefinition.Name))
					{
						failureInfos.Clear();
						for (int i = 0; i < anomalyReductionDefinition.Prerequisites.Length; i++)
						{
							Prerequisite prerequisite = anomalyReductionDefinition.Prerequisites[i];
							if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(planet.ColonizedPlanet.SimulationObject, prerequisite, ConstructionFlags.Discard))
							{
								FailureInfo.Add(prerequisite, failureInfos);
							}
						}
						break;
					}
				}
			}
			Gui.FormatButtonHint(this.HintButton.AgeTransform, failureInfos, true);
		}
	}

	public override void Unbind()
	{
		this.Tooltip.ReleaseData();
		base.Unbind();
	}

	public void OnHintCb()
	{
		// The hint is activated only when Gui reports it as active for this button.
		if (Gui.IsHintActive(this.HintButton.AgeTransform))
		{
			Gui.ActivateHint(this.HintButton.AgeTransform);
		}
	}

	public GuiAnomaly GuiAnomaly;

	public AgeControlButton HintButton;
}
