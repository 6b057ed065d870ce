/*
 * Shows one simulation property of a SimulationObject context: its title and formatted value with
 * symbol, an optional stock bonus and stock line, and the modifiers parsed for each related
 * property. The effect lines are laid out first and the stock group is placed under them. The
 * panel then either hides when nothing is visible or fits its height to the content with a
 * minimum.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureSimulationProperty : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel ValueLabel;

	public GuiEffectMapper EffectMapper;

	public AgeTransform StockGroup;

	public AgePrimitiveLabel StockLabel;

	/// <summary>
	/// The stock value must exceed this threshold, 1000 by default, for the stock line to show.
	/// </summary>
	public float MinimalStockValue = 1000f;

	public PanelFeatureSimulationProperty()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		GuiSimulationProperty guiSimulationProperty = this.target as GuiSimulationProperty;
		if (guiSimulationProperty == null)
		{
			this.FailAndHide("Target '{0}' is not a GuiSimulationProperty.", new object[] { this.target });
			return;
		}
		SimulationObject simulationObject = context as SimulationObject;
		if (simulationObject == null)
		{
			this.FailAndHide("Context '{0}' is not a SimulationObject.", new object[] { this.context });
			return;
		}
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// The default format shows at most one decimal: 12.34 becomes "12.3".
		string format = "#####0.#";
		// Title, value and stock are set only when the property name exists and the object has
		// that property; otherwise the labels keep their previous content.
		if (StaticString.Exists(guiSimulationProperty.Name) && simulationObject.ContainsProperty(guiSimulationProperty.Name))
		{
			string symbolString;
			ExtendedGuiElement extendedGuiElement = Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(guiSimulationProperty.Name);
			if (extendedGuiElement != null)
			{
				this.TitleLabel.Text = extendedGuiElement.Title;
				symbolString = extendedGuiElement.SymbolString;
				if (extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Percent)
				{
					// The percent pattern multiplies by 100, so 0.25 shows "25%".
					format = "#####0%";
				}
			}
			else
			{
				// Without an extended element, the title is a localization key built from the
				// name, and no symbol follows the value.
				this.TitleLabel.Text = string.Concat("%", guiSimulationProperty.Name, "Title");
				symbolString = string.Empty;
			}
			this.ValueLabel.Text = simulationObject.GetPropertyValue(guiSimulationProperty.Name).ToString(format) + ' ' + symbolString;
			float stockBonus = guiSimulationProperty.StockBonus;
			if (stockBonus != 0f)
			{
				AgePrimitiveLabel agePrimitiveLabel = this.ValueLabel;
				string text = agePrimitiveLabel.Text;
				// A nonzero stock bonus is appended in parentheses inside color markup, prefixed
				// with "+" when positive and "-" otherwise.
				agePrimitiveLabel.Text = text + "#12CA00#(" + (stockBonus > 0f ? "+" : "-") + stockBonus.ToString() + ")#REVERT#";
			}
			this.StockGroup.Visible = false;
			if (guiSimulationProperty.StockProperty != null)
			{
				float stockValue = simulationObject.GetPropertyValue(guiSimulationProperty.StockProperty);
				if (stockValue > this.MinimalStockValue)
				{
					this.StockLabel.Text = string.Concat(Gui.GetSymbolString(guiSimulationProperty.StockProperty, true, false), stockValue.ToString(0, false, false));
					this.StockGroup.Visible = true;
				}
			}
		}
		// Modifiers are parsed for every entry in Properties, even when the main property was
		// absent, and all of them land in one list.
		for (int i = 0; i < guiSimulationProperty.Properties.Length; i++)
		{
			simulationEffectParser.ParseSimulationPropertyModifiers(simulationObject, guiSimulationProperty.Properties[i].Name, effectDescriptions, guiSimulationProperty.Properties[i].Inverted);
		}
		this.EffectMapper.LoadEffects(effectDescriptions, true, false, true);
		this.EffectMapper.EffectLinesTable.ArrangeChildren(false);
		// The stock group sits directly below the arranged effect lines, so the arranging step
		// must come first.
		this.StockGroup.Y = this.EffectMapper.EffectLinesTable.Y + this.EffectMapper.EffectLinesTable.Height;
		if (!this.TitleLabel.Visible && !this.ValueLabel.Visible && this.EffectMapper.EffectLinesTable.Height == 0f)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.FitToLastVisibleChildVertically();
		if (base.AgeTransform.Height < this.minimumHeight)
		{
			base.AgeTransform.Height = this.minimumHeight;
		}
	}
}
