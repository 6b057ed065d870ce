/*
 * Lists the recipe slots of an inspected empire. BindInspectedEmpire must run before Refresh,
 * because Refresh reads the treasury's available slots. Refresh builds one entry per available
 * slot, appends an entry for each database slot definition that no available slot uses, and binds
 * one RecipeLine per entry. With no available slots it shows a label with a failure tooltip
 * instead. Clicking a line opens the recipe creation window for that line's slot.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class RecipesPanel : GuiPanel
{
    public Transform RecipeLinePrefab;
    public AgeTransform RecipeLinesTable;
    public AgePrimitiveLabel NoAvailableRecipeLabel;

    private DepartmentOfTheTreasury departmentOfTheTreasury;
    private DepartmentOfScience departmentOfScience;


    public Empire InspectedEmpire { get; private set; }


    public void BindInspectedEmpire(Empire empire)
    {
        this.InspectedEmpire = empire;
        this.departmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
        Gui.AssertNotNull(departmentOfTheTreasury);
        this.departmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
        Gui.AssertNotNull(departmentOfScience);
    }

    public void UnbindInspectedEmpire()
    {
        this.departmentOfTheTreasury = null;
        this.departmentOfScience = null;
        this.InspectedEmpire = null;
    }

    #region GuiBehaviour Members

    protected override void Refresh()
    {
        base.Refresh();
        // List order is the available slots in their treasury index order, followed by the
        // appended definition entries.
        List<GuiRecipeSlot> guiRecipeSlotsList = new List<GuiRecipeSlot>();
        for (int i = 0; i < this.departmentOfTheTreasury.AvailableRecipeSlots.Count; i++)
        {
            guiRecipeSlotsList.Add(new GuiRecipeSlot(this.departmentOfTheTreasury.AvailableRecipeSlots[i], i));
        }

        if (guiRecipeSlotsList.Count > 0)
        {
            // The definition database is only read when at least one slot is available; otherwise
            // the no-recipe label branch runs.
            IDatabase<RecipeSlotDefinition> databaseRecipeSlots = Databases.GetDatabase<RecipeSlotDefinition>(false);
            Gui.AssertNotNull(databaseRecipeSlots);
            RecipeSlotDefinition[] recipeSlotsDefinitions = databaseRecipeSlots.GetValues();
            for (int i = 0; i < recipeSlotsDefinitions.Length; i++)
            {
                RecipeSlotDefinition recipeSlotDefinition = recipeSlotsDefinitions[i];
                bool recipeSlotDefinitionFound = false;
                // Linear scan over the slot entries; an entry with a null RecipeSlot never matches
                // a definition.
                for (int j = 0; j < guiRecipeSlotsList.Count; j++)
                {
                    GuiRecipeSlot currentGuiRecipeSlot = guiRecipeSlotsList[j];
                    if (currentGuiRecipeSlot.RecipeSlot != null && currentGuiRecipeSlot.RecipeSlot.RecipeSlotDefinition == recipeSlotDefinition)
                    {
                        recipeSlotDefinitionFound = true;
                        break;
                    }
                }

                if (!recipeSlotDefinitionFound)
                {
                    // The entry is built from the definition's index in the database array and
                    // true, rather than from a treasury slot.
                    guiRecipeSlotsList.Add(new GuiRecipeSlot(i, true));
                }
            }

            // Every existing line is unbound before the table is resized and rebound, including
            // lines that will not be reused.
            RecipeLine[] recipeLines = this.RecipeLinesTable.GetChildren<RecipeLine>(true).ToArray();
            for (int i = 0; i < recipeLines.Length; i++)
            {
                recipeLines[i].Unbind();
            }

            this.RecipeLinesTable.Visible = true;
            this.NoAvailableRecipeLabel.Visible = false;

            this.RecipeLinesTable.ReserveChildren(guiRecipeSlotsList.Count, this.RecipeLinePrefab, "RecipeLine");
            this.RecipeLinesTable.RefreshChildrenIList(guiRecipeSlotsList, this.RefreshRecipeLine);
            this.RecipeLinesTable.ArrangeChildren(false);
        }
        else
        {
            this.RecipeLinesTable.Visible = false;
            this.NoAvailableRecipeLabel.Visible = true;
            this.NoAvailableRecipeLabel.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%EconomyNoAvailableRecipeDescription", FailureFlags.RecipeTechnologyNotResearched, null, null, null);
        }

        // Runs in both branches so the panel height follows whichever of the table or the label is
        // visible.
        this.AgeTransform.FitToLastVisibleChildVertically();
    }

    #endregion

    private void RefreshRecipeLine(AgeTransform tableItem, GuiRecipeSlot guiRecipeSlot, int index)
    {
        RecipeLine recipeLine = tableItem.GetComponent<RecipeLine>();
        if (recipeLine != null)
        {
            recipeLine.CreationMode = false;
            // Lines are numbered from 1 (index + 1). The last argument is true when the slot has
            // no GuiRecipe.
            recipeLine.Bind(guiRecipeSlot, departmentOfTheTreasury, this.gameObject, index + 1, guiRecipeSlot.GuiRecipe == null);
        }
    }

    private void OnClickLine(RecipeLine recipeLine)
    {
        RecipeCreationModalWindow window = Gui.GuiService.GetWindow<RecipeCreationModalWindow>(true);
        window.GuiRecipeSlot = recipeLine.GuiRecipeSlot;
        Gui.GuiService.ShowWindow(window, false);
    }

    private void OnPanelCb(GameObject gameObject = null)
    {
        // Acts only in god mode when no recipe slots are available. The technology is unlocked on
        // the player empire, not the inspected one, and Dirty is set so Refresh rebuilds the list.
        if (this.departmentOfTheTreasury.AvailableRecipeSlots.Count == 0 && GodGalaxyCursor.IsGuiInGodMode())
        {
            DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
            departmentOfScience.UnlockTechnology("TechnologyStageDefinitionEconomyAndTrade3", false, false, false, false, true, false);
            this.Dirty = true;
        }
    }
}
