/*
 * Bind fills one government card for a Senate: the title and image with a shared tooltip, the
 * required happiness compared with the empire's happiness, the final cost, the feature effects,
 * and the election actions belonging to that government. Those actions come from the static filter
 * and are shown as toggles that are switched off and disabled. Clicks are forwarded to the client
 * object given to Bind by message. Unbind drops the senate, government and client references.
 */
using Cyrotor.Extensions;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GovernmentItem : GuiBehaviour
{
	public GuiGovernment GuiGovernment { get; private set; }

	public Senate Senate { get; private set; }

	/// <summary>
	/// Keeps only actions whose Category equals the government's Name. An action with null
	/// Prerequisites is kept. Otherwise it is kept only if at least one technology prerequisite
	/// passes against the player empire's research tags: a plain one passes when the tags contain
	/// its content, and an inverted one passes when they do not. Non-technology prerequisites never
	/// keep an action, and a non-null empty array drops it. Example: a single non-inverted
	/// technology prerequisite whose tag is present keeps the action.
	/// </summary>
	public static List<ElectionActionDefinition> FilterElectionActionsOfGovernment(GovernmentDefinition governmentDefinition, ElectionActionDefinition[] electionActionDefinitions)
	{
		List<ElectionActionDefinition> filteredActions = new List<ElectionActionDefinition>();
		DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
		foreach (ElectionActionDefinition electionActionDefinition in electionActionDefinitions)
		{
			if (electionActionDefinition.Category == governmentDefinition.Name)
			{
				bool keepAction = true;
				if (electionActionDefinition.Prerequisites != null)
				{
					keepAction = false;
					for (int j = 0; j < electionActionDefinition.Prerequisites.Length; j++)
					{
						Prerequisite prerequisite = electionActionDefinition.Prerequisites[j];
						if (prerequisite != null && prerequisite is TechnologyPrerequisite)
						{
							string prerequisiteContent = (prerequisite as TechnologyPrerequisite).PrerequisiteContent;
							if (!prerequisite.Inverted && departmentOfScience.ResearchSimulationObjectWrapper.GetTags().Contains(prerequisiteContent))
							{
								keepAction = true;
							}
							else if (prerequisite.Inverted && !departmentOfScience.ResearchSimulationObjectWrapper.GetTags().Contains(prerequisiteContent))
							{
								keepAction = true;
							}
						}
					}
				}
				if (keepAction)
				{
					filteredActions.Add(electionActionDefinition);
				}
			}
		}
		return filteredActions;
	}

	public void Bind(Senate senate, GuiGovernment guiGovernment, GameObject client, ElectionActionDefinition[] electionActionDefinitions)
	{
		this.client = client;
		this.GuiGovernment = guiGovernment;
		this.Senate = senate;
		this.TitleLabel.Text = Gui.GetTitle(this.GuiGovernment.Name);
		AgeTooltip ageTooltip = this.TitleLabel.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiGovernment.TooltipClass;
		ageTooltip.Content = guiGovernment.Name;
		ageTooltip.Target = guiGovernment;
		ageTooltip.Context = this.Senate.Empire;
		this.GovernmentImage.Image = guiGovernment.GetImage(Gui.ImageSize.Large);
		// The image gets the same tooltip settings as the title through Copy.
		this.GovernmentImage.AgeTransform.AgeTooltip.Copy(ageTooltip);
		// Happiness and cost labels are optional, and both must be set for either to be filled.
		if (this.HappinessValue != null && this.CostValue != null)
		{
			// Happiness exactly equal to the requirement counts as enough.
			bool enoughHappiness = this.Senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness) >= guiGovernment.Definition.GetRequiredHappiness(senate.Empire);
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Happiness);
			if (enoughHappiness)
			{
				this.HappinessValue.Text = string.Format("{0} {1}{2}#REVERT#", this.GuiGovernment.Definition.GetRequiredHappiness(this.Senate.Empire).ToString(0, false, false), AgeUtils.ColorToHexaKey(extendedGuiElement.Color), extendedGuiElement.SymbolString);
			}
			else
			{
				// When happiness is short, slot {3} wraps the required number in the Error color.
				// Each color run is closed by #REVERT#, and the happiness symbol keeps its own
				// color as in the enough case.
				this.HappinessValue.Text = string.Format("{3}{0}#REVERT# {1}{2}#REVERT#", new object[]
				{
					this.GuiGovernment.Definition.GetRequiredHappiness(this.Senate.Empire).ToString(0, false, false),
					AgeUtils.ColorToHexaKey(extendedGuiElement.Color),
					extendedGuiElement.SymbolString,
					AgeUtils.ColorToHexaKey(Gui.GetColor("Error", false))
				});
			}
			this.CostValue.Text = guiGovernment.GetFinalCostsString(Gui.PlayerEmpire);
		}
		this.PanelFeatureEffects.AgeTransform.Visible = true;
		this.PanelFeatureEffects.Bind(guiGovernment.Definition.Name, guiGovernment.Definition, this.Senate.Empire);
		// The filtered list is kept in a field for the table refresh. When it is empty, the table
		// is hidden and the none label is shown instead.
		this.filteredActions = GovernmentItem.FilterElectionActionsOfGovernment(guiGovernment.Definition, electionActionDefinitions);
		if (this.filteredActions.Count > 0)
		{
			this.ElectionActionsTable.Visible = true;
			this.ElectionActionsNoneLabel.Visible = false;
			this.ElectionActionsTable.ReserveChildren(this.filteredActions.Count, this.ElectionActionPrefab, "Item");
			this.ElectionActionsTable.RefreshChildrenIList<ElectionActionDefinition>(this.filteredActions, new AgeTransform.RefreshTableItem<ElectionActionDefinition>(this.SetupElectionAction));
			this.ElectionActionsTable.ArrangeChildren(false);
		}
		else
		{
			this.ElectionActionsTable.Visible = false;
			this.ElectionActionsNoneLabel.Visible = true;
		}
		this.ContentTable.ArrangeChildren(false);
	}

	public void Unbind()
	{
		this.Senate = null;
		this.client = null;
		this.GuiGovernment = null;
	}

	/// <summary>
	/// Reads Senate.Empire, so this only works while the item is bound. Each toggle is forced off
	/// and disabled, which makes the action list display-only.
	/// </summary>
	private void SetupElectionAction(AgeTransform tableItem, ElectionActionDefinition electionActionDefinition, int index)
	{
		ElectionActionToggle component = tableItem.GetComponent<ElectionActionToggle>();
		if (component != null)
		{
			component.Bind(electionActionDefinition, this.Senate.Empire, base.gameObject);
			component.Toggle.State = false;
			component.Toggle.Enable = false;
		}
	}

	/// <summary>
	/// Sends "OnGovernmentSelectedCb" with this item to the client through Unity's SendMessage.
	/// After Unbind the client is null, so a click does nothing.
	/// </summary>
	private void OnClickCb(GameObject o = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnGovernmentSelectedCb", this);
		}
	}

	public AgeControlToggle Toggle;

	public AgeTransform ContentTable;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveImage GovernmentImage;

	public AgePrimitiveLabel HappinessValue;

	public AgePrimitiveLabel CostValue;

	public PanelFeatureEffects PanelFeatureEffects;

	public AgePrimitiveLabel ElectionActionsNoneLabel;

	public AgeTransform ElectionActionsTable;

	public Transform ElectionActionPrefab;

	private GameObject client;

	private List<ElectionActionDefinition> filteredActions;
}
