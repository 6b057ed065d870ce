/*
 * Lists every active hero in a table. Load binds GuiTable to the "HeroCompleteListTable" element.
 * OnBeginShow takes the Academy from the current game, closing at once if there is no game service
 * or game, and marks the window dirty. Refresh wraps each active hero in a GuiHero for the table.
 * Hiding ends the table's hide and drops the hero collection, and a player empire change closes
 * the window.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class HeroCompleteListModalWindow : GuiModalWindow
{
	public GuiTable GuiTable;

	public Academy Academy
	{
		get;
		private set;
	}

	private TableGuiElement tableGuiElement;
	/// <summary>
	/// Taken at show time and set to null on hide, so Refresh relies on a prior show.
	/// </summary>
	private ReadOnlyCollection<Hero> activeHeroes;

	protected override IEnumerator Load()
	{
		yield return base.Load();

		this.tableGuiElement = Gui.GetGuiElement((StaticString)"HeroCompleteListTable") as TableGuiElement;
		Gui.AssertNotNull(this.tableGuiElement);

		GuiTable.Bind(gameObject, this.tableGuiElement, false, true);
	}

	protected override void Unload()
	{
		base.Unload();
		this.GuiTable.Unbind();

		this.tableGuiElement = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Gui.GuiService.HideWindow(this, true);
			return;
		}

		Game game = gameService.Game as Game;
		if (game == null)
		{
			Gui.GuiService.HideWindow(this, true);
			return;
		}

		this.Academy = game.Academy;
		this.activeHeroes = this.Academy.ActiveHeroes;

		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.GuiTable.BeginHide();
	}

	protected override void OnEndHide()
	{
		this.GuiTable.EndHide();
		this.activeHeroes = null;

		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();

		List<object> updatedItems = new List<object>();
		// Stays empty; every refresh sends each hero as an update.
		List<object> removedItems = new List<object>();

		foreach (Hero hero in this.activeHeroes)
		{
			GuiHero guiHero = new GuiHero(hero);

			updatedItems.Add(guiHero);
		}

		this.GuiTable.Refresh(updatedItems, removedItems, null);
	}

	private void OnLineSelection(GuiTableLine line)
	{
	}

	private void OnLineDoubleClick(GuiTableLine line)
	{
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		Gui.GuiService.HideWindow(this);
	}
}
