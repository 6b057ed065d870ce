/*
 * Fills one category block of the planet scan view: the icon and title come from the category's
 * GUI element. One stat line is created or reused per entry, and each line is refreshed against
 * the same scan window. The lines are then laid out and the block's height is fitted to the last
 * visible line.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetStatsCategoryItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgeTransform StatLinesTable;

	public Transform PlanetStatLinePrefab;

	public Transform PlanetStatsListPrefab;

	private PlanetScanViewWindow planetScanViewWindow;

	public void Refresh(PlanetScanViewWindowGuiElement.PlanetStatsCategory category, PlanetScanViewWindow planetScanViewWindow)
	{
		this.planetScanViewWindow = planetScanViewWindow;
		GuiElement guiElement = Gui.GetGuiElement("PlanetScanViewCategory" + category.Name);
		this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
		this.Title.Text = guiElement.Title;
		if (category.Entries != null)
		{
			// Makes sure there are enough line children for the entries before each one is
			// refreshed with its entry.
			this.StatLinesTable.ReserveChildren(category.Entries.Length, this.PlanetStatLinePrefab, "PlanetStatLine");
			this.StatLinesTable.RefreshChildrenArray<PlanetScanViewWindowGuiElement.PlanetStatsEntry>(category.Entries, new AgeTransform.RefreshTableItem<PlanetScanViewWindowGuiElement.PlanetStatsEntry>(this.RefreshStatLine));
		}
		// Runs even without entries, so the lines already in the table are still arranged and
		// measured.
		this.StatLinesTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	private void RefreshStatLine(AgeTransform tableItem, PlanetScanViewWindowGuiElement.PlanetStatsEntry entry, int index)
	{
		// Each row made from the line prefab must carry a PlanetStatLine component; the window is
		// passed along for its base stats, modifiers and shared Random.
		PlanetStatLine component = tableItem.GetComponent<PlanetStatLine>();
		component.Refresh(entry, this.planetScanViewWindow);
	}
}
