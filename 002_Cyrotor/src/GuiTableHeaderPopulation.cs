/*
 * Header variant for population columns. After the base Refresh, it looks up the column name in
 * the PopulationDefinition database. On a match it replaces the text label with the population's
 * medium image and points the tooltip at the population definition, in the player empire's
 * context. Otherwise it shows the text label again and anchors the tooltip to the header with the
 * base description.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;


public class GuiTableHeaderPopulation : GuiTableHeader
{
    #region Fields
    public AgePrimitiveImage HeaderIcon;
    #endregion

    #region Public methods
    public override void Refresh(TableGuiElement.ColumnInfo columnInfo, TableGuiElement tableGuiElement, GuiTable guiTable, int order)
    {
        // Releases the tooltip's data before the base Refresh writes its content and before one of
        // the branches below sets the class and anchor.
        this.Tooltip.ReleaseData();

        base.Refresh(columnInfo, tableGuiElement, guiTable, order);

        IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
        PopulationDefinition populationDefinition;
        if (database.TryGetValue(this.PropertyName, out populationDefinition))
        {
            GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationDefinition.Name);

            this.HeaderIcon.Visible = true;
            this.Label.Visible = false;
            this.HeaderIcon.Image = guiPopulationDefinition.GetImage(Gui.ImageSize.Medium);
            this.Tooltip.Class = guiPopulationDefinition.TooltipClass;
            // Replaces the description key that the base Refresh set with the population title.
            this.Tooltip.Content = guiPopulationDefinition.Title;
            this.Tooltip.Target = guiPopulationDefinition;
            this.Tooltip.Context = Gui.PlayerEmpire;
            this.Tooltip.Anchor = null;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.BottomLeftCorner;
        }
        else
        {
            this.HeaderIcon.Visible = false;
            this.Label.Visible = true;
            // An empty class and the base description key give a plain text tooltip, anchored to
            // this header so that it fits and flips around it.
            this.Tooltip.Class = string.Empty;
            this.Tooltip.Anchor = this.AgeTransform;
            this.Tooltip.AnchorMode = AgeTooltipAnchorMode.FitHorizontally | AgeTooltipAnchorMode.FlipVertically | AgeTooltipAnchorMode.MoveHorizontally;
        }
    }
    #endregion
}
