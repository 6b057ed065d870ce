/*
 * A slot that may hold an ingredient. When filled, it shows the cost in the ingredient's main
 * resource, coloured by whether the empire can pay it, along with the effect icon and a tooltip.
 * When empty, it shows the empty group and a localized description tooltip. Clicks are sent to the
 * client as OnClickIngredientSlot, with the slot as the argument.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class IngredientSlot : GuiBehaviour
{
	public AgeTooltip Tooltip;
	public AgeTransform FilledGroup;
	public AgePrimitiveLabel IngredientAmountLabel;
	public AgePrimitiveImage EffectIcon;
	public AgeTransform EmptyGroup;
	public AgeControlButton Button;
	private static readonly StaticString SlotIndexVariableName = "SlotIndex";
	/// <summary>
	/// A single-element array reused on every Bind; it carries the SlotIndex variable into the cost
	/// calculation, so the cost may depend on the slot's position.
	/// </summary>
	private KeyValuePair<StaticString, object>[] interpreterVariables = new KeyValuePair<StaticString, object>[1];

	public GuiIngredient GuiIngredient { get; private set; }

	public GameObject Client { get; private set; }

	public void Bind(Empire empire, GuiIngredient guiIngredient, int slotIndex, GameObject client)
	{
		this.GuiIngredient = guiIngredient;
		this.Client = client;
		this.Button.Enable = (this.Client != null && this.GuiIngredient != null);
		// This must be set before CostInMainResource below, which reads these variables.
		this.interpreterVariables[0] = new KeyValuePair<StaticString, object>(SlotIndexVariableName, slotIndex);
		if (this.GuiIngredient != null)
		{
			this.FilledGroup.Visible = true;
			this.EmptyGroup.Visible = false;

			float costInaRelevantResource = guiIngredient.CostInMainResource(empire, interpreterVariables);
			string iamount = costInaRelevantResource.ToString(0, false, false) + Gui.GetSymbolString(this.GuiIngredient.GuiResource.Name, true, false);
			this.IngredientAmountLabel.Text = iamount;
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			// The cost is negated because the check asks whether that amount can be taken from the
			// empire; it is passed by ref, so a separate variable keeps the call from changing the
			// shown cost.
			float iamount_neg = costInaRelevantResource * -1f;
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible((SimulationObject)empire, guiIngredient.ResourceName, ref iamount_neg))
			{
				this.IngredientAmountLabel.TintColor = Gui.GetColor("UnaffordableCost", false);
			}
			else {
				this.IngredientAmountLabel.TintColor = Gui.GetColor("ColorLabelVariable", false);
			}
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(this.GuiIngredient.GuiResource.TargetEffect);
			this.EffectIcon.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			this.EffectIcon.TintColor = extendedGuiElement.Color;
			this.Tooltip.Anchor = null;
			this.Tooltip.AnchorMode = AgeTooltipAnchorMode.SurroundingRight;
			this.Tooltip.Class = guiIngredient.TooltipClass;
			this.Tooltip.Target = guiIngredient.GetAdaptedGuiIngredient(empire);
			this.Tooltip.Context = empire;
			// The click callback is wired only when the button is enabled, that is, when both a
			// client and an ingredient are present.
			if (this.Button.Enable)
			{
				this.Button.OnActivateMethod = "OnClickCb";
				this.Button.OnActivateObject = base.gameObject;
				return;
			}
		}
		else
		{
			this.EmptyGroup.Visible = true;
			this.FilledGroup.Visible = false;
			// An empty slot anchors its tooltip to itself, attached at the top, with no class and
			// a fixed description key.
			this.Tooltip.Anchor = base.AgeTransform;
			this.Tooltip.AnchorMode = AgeTooltipAnchorMode.AttachedTop;
			this.Tooltip.Class = string.Empty;
			this.Tooltip.Content = "%EconomyEmptyIngredientDescription";
		}
	}

	public void Unbind()
	{
		this.GuiIngredient = null;
		this.IngredientAmountLabel.Text = string.Empty;
		this.EffectIcon.Image = Gui.GetTransparentTexture();
		this.Tooltip.ReleaseData();
	}

	private void OnClickCb(GameObject obj = null)
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnClickIngredientSlot", this);
			// After notifying the client, the manager's overrolled transform is cleared.
			AgeManager.Instance.OverrolledTransform = null;
		}
	}
}
