/*
 * Describes a curiosity for the player: rewards text from its displayed type, difficulty followed
 * by the empire's expedition power in parentheses, and an optional construction cost. The rewards
 * text and power are read from the curiosity definition and the player empire, and the children
 * are arranged afterwards.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class PanelFeatureCuriosityGameplay : GuiPanelFeature
{
	public AgePrimitiveLabel RewardsLabel;

	public AgePrimitiveLabel ExpeditionPowerLabel;

	public AgeTransform ConstructionCostGroup;

	public AgePrimitiveLabel ConstructionCostValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		// A null target fails this cast and goes through the same FailAndHide as a target of the
		// wrong type.
		ICuriosityProvider curiosityProvider = target as ICuriosityProvider;
		if (curiosityProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ICuriosityProvider.", new object[]
			{
				this.target
			});
			return;
		}
		Curiosity curiosity = curiosityProvider.Curiosity;
		if (curiosity == null)
		{
			this.FailAndHide("Curiosity is null.", new object[]
			{
				this.target
			});
			return;
		}
		CuriosityTypeGuiElement curiosityTypeGuiElement = Gui.GetGuiElement(curiosity.CuriosityDefinition.DisplayedType) as CuriosityTypeGuiElement;
		Gui.AssertNotNull(curiosityTypeGuiElement);
		this.RewardsLabel.Text = Gui.Localize(curiosityTypeGuiElement.RewardsDescription);
		// Expedition power is read as a float property and rounded to the nearest integer.
		int expeditionPower = Mathf.RoundToInt(Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.ExpeditionPower));
		string text = curiosity.CuriosityDefinition.Difficulty.ToString();
		text += " (";
		// The power is shown in the Error color when the empire cannot search the curiosity;
		// guardian curiosities always show it plain, e.g. "<difficulty> (12)".
		if (curiosity.CanBeSearched(Gui.PlayerEmpire, null, null) || curiosity.CuriosityDefinition.DisplayedType == GuardiansManager.GuardianCuriosityType)
		{
			text += expeditionPower;
		}
		else
		{
			text += Gui.ColorizeText(expeditionPower.ToString(), Gui.GetColor("Error", false));
		}
		text += ")";
		this.ExpeditionPowerLabel.Text = text;
		string constructionCost = curiosityProvider.ConstructionCost;
		// The cost group is hidden when the provider's construction cost is null or empty.
		this.ConstructionCostGroup.Visible = !string.IsNullOrEmpty(constructionCost);
		if (this.ConstructionCostGroup.Visible)
		{
			this.ConstructionCostValue.Text = constructionCost;
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
