#region Usings
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
#endregion

/// <summary>
/// Displays the suggested technologies
/// </summary>
public class SuggestedTechnologiesPanel : GuiPanel
{
	// === Class Fields ===

	public AgeTransform SuggestedTechnologiesTable;

	public Transform TechnologyItemHelperPrefab;

	// === Properties ===
	public bool FirstShow { get; set; }

	/// <summary>
	/// Gets the department of sciences.
	/// </summary>
	public DepartmentOfScience DepartmentOfScience { get; set; }

	private TechnologyScreen TechnologyScreen { get; set; }

	public override void Load()
	{
		base.Load();
		this.TechnologyScreen = Gui.GuiService.GetWindow<TechnologyScreen>(true);
	}

	/// <summary>
	/// This method gets called when the instance is unloaded.
	/// </summary>
	public override void Unload()
	{
		this.TechnologyScreen = null;
		base.Unload();
	}

	/// <summary>
	/// Called just before the instance becomes visible.
	/// </summary>
	/// <param name="instant">true if the the showing has to be done immediatly.</param>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// DepartmentOfScience must be set before the panel is shown; it is read here without a
		// null check.
		ReadOnlyCollection<TechnologyDefinition> suggestedTechnologies = this.DepartmentOfScience.SuggestedTechnologies;

		// Hide this control if there is no suggestion.
		this.SuggestedTechnologiesTable.Visible = suggestedTechnologies.Count > 0;

		if (this.SuggestedTechnologiesTable.Visible)
		{
			// Force the visibility of the technology item helpers.
			this.SuggestedTechnologiesTable.StrictVisibility = true;

			// Create the technology item helpers if necessary.
			this.SuggestedTechnologiesTable.ReserveChildren(suggestedTechnologies.Count, this.TechnologyItemHelperPrefab, "Item");

			// Refresh this control with the suggestions
			this.SuggestedTechnologiesTable.RefreshChildrenIList<TechnologyDefinition>(suggestedTechnologies, this.RefreshTechnologyItemHelper);

			// Spread all the child controls evenly from down to up
			this.SuggestedTechnologiesTable.ArrangeChildren(false);

			// Only the first show plays the entry animation; later shows reset the modifiers
			// without replaying it.
			if (this.FirstShow)
			{
				this.SuggestedTechnologiesTable.StartAllModifiers(true, true);
			}
			else
			{
				this.SuggestedTechnologiesTable.ResetAllModifiers();
			}
		}
	}

	protected override void OnEndHide()
	{
		// Unbinds TechnologyItemHelpers
		foreach (AgeTransform item in this.SuggestedTechnologiesTable.Children)
		{
			TechnologyItem2 technologyItem = item.GetComponent<TechnologyItem2>();
			// Every child of the table must carry a TechnologyItem2 component.
			technologyItem.UnbindAsHelper();
		}

		base.OnEndHide();
	}

	private void RefreshTechnologyItemHelper(AgeTransform item, TechnologyDefinition technologyDefinition, int index)
	{
		if (this.DepartmentOfScience.GetTechnologyState(technologyDefinition.Name) == ScienceConstructibleElement.State.Available)
		{
			var guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyDefinition.Name);
			var technologyItem = item.GetComponent<TechnologyItem2>();
			technologyItem.BindAsHelper(guiTechnology, this.DepartmentOfScience, this.gameObject);

			AgeModifierSet ageModifierSet = item.AgeFirstModifierSet;
			// Entries are staggered by 0.2 s each, so the item at index 3 starts 0.6 s after the
			// first; the modifier set needs at least two items.
			ageModifierSet.ModifierItems[0].StartDelay = 0.2f * index;
			ageModifierSet.ModifierItems[1].StartDelay = 0.2f * index;

			// Display the suggestion of the mini-technology tree
			technologyItem.BottomSuggestionGroup.Visible = false;
			StaticString quad = technologyDefinition.TechnologyStage.TechnologyQuadrant.Name;
			// An empty quadrant name keeps the bottom suggestion hidden; any other name must be a
			// key in TechnologyScreen.QuadrantsByName.
			if (!string.IsNullOrEmpty(quad))
			{
				technologyItem.BottomSuggestionGroup.Visible = true;
				technologyItem.UpdateSuggestionBottom(this.TechnologyScreen.QuadrantsByName[quad].QuadrantGuiElement);
			}
		}
		else
		{
			// A suggestion that is no longer Available is hidden but keeps its slot in the table.
			item.Visible = false;
		}
	}

	#region Order

	private void OnToggleItem(TechnologyItem2 item)
	{
		PlayerController playerController = Gui.GetActivePlayerController();
		// Research is appended at the tail of the queue, after anything already queued.
		Order order = new OrderQueueResearch(playerController.Empire.Index, item.GuiTechnology.Name, OrderQueueResearch.QueuePosition.Tail);
		playerController.PostOrder(order);
		Gui.PlaySound(3615539039);
	}

	#endregion
}
