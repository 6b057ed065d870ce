/*
 * Shows one empire's side in a ground battle viewer. Bind stores the report, viewer and empire,
 * tints the images and faction icon from the displayed empire, and builds one GuiTroop per troop
 * type. Refresh then fills one TroopLine per troop, so Bind must come first because Refresh reads
 * the list and state Bind stored. The empire alone decides whether the card shows the attacker or
 * defender side; the displayed empire only sets the visuals and troop wrappers.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleViewerCard : GuiBehaviour
{
	private GroundBattleBattleReport BattleReport { get; set; }

	private GroundBattleViewer GroundBattleViewer { get; set; }

	private Empire Empire { get; set; }

	private List<GuiTroop> GuiTroops { get; set; }

	private bool IsAttacker { get; set; }

	/// <summary>
	/// With a single empire, that empire both chooses the side and is the one displayed.
	/// </summary>
	public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report, GroundBattleViewer groundBattleViewer, Empire empire)
	{
		this.Bind(groundBattle, report, groundBattleViewer, empire, empire);
	}

	public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report, GroundBattleViewer groundBattleViewer, Empire empire, Empire displayedEmpire)
	{
		this.BattleReport = report;
		this.GroundBattleViewer = groundBattleViewer;
		this.Empire = empire;
		this.IsAttacker = (groundBattle.AttackerEmpire == this.Empire);
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(displayedEmpire);
		for (int i = 0; i < this.ColoredImages.Length; i++)
		{
			this.ColoredImages[i].TintColor = guiEmpire.Empire.DefaultColor;
		}
		this.FactionIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
		this.GuiTroops = new List<GuiTroop>();
		// Troops follow the order returned by Enum.GetValues. That position is the index
		// RefreshTroopLine uses into the report's count arrays.
		GroundBattleTroopType[] array = (GroundBattleTroopType[])Enum.GetValues(typeof(GroundBattleTroopType));
		for (int j = 0; j < array.Length; j++)
		{
			GroundBattleTroopType type = array[j];
			this.GuiTroops.Add(new GuiTroop(displayedEmpire, type));
		}
		// For a LesserEmpire, the leader name is resolved through the attacker fleet's GUID or the
		// defender's colonized star system's GUID, depending on the side. Other empires use the
		// overload without a GUID.
		if (this.Empire is LesserEmpire)
		{
			if (this.IsAttacker)
			{
				this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(groundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false, false, "%EmpireYouTitle");
			}
			else
			{
				this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(groundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false, false, "%EmpireYouTitle");
			}
		}
		else
		{
			this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, false, false, "%EmpireYouTitle");
		}
		// The name group's width is the label's X plus its width plus its right margin; for
		// example, 10 + 120 + 5 gives 135. The group is then hidden and its modifiers reset.
		this.EmpireNameGroup.Width = this.EmpireNameLabel.AgeTransform.X + this.EmpireNameLabel.AgeTransform.Width + this.EmpireNameLabel.AgeTransform.PixelMarginRight;
		this.EmpireNameGroup.Visible = false;
		this.EmpireNameGroup.ResetAllModifiers(true, false, false);
	}

	public void Refresh()
	{
		this.TroopsTable.ReserveChildren(this.GuiTroops.Count, this.TroopLinePrefab, "TroopLine");
		this.TroopsTable.RefreshChildrenIList<GuiTroop>(this.GuiTroops, new AgeTransform.RefreshTableItem<GuiTroop>(this.RefreshTroopLine));
		this.TroopsTable.ArrangeChildren(false);
	}

	private void RefreshTroopLine(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopLine component = tableItem.GetComponent<TroopLine>();
		if (component != null)
		{
			Empire viewer = Gui.PlayerEmpire;
			// The initial count comes from the defender or attacker array at this index, and the
			// alive count comes from the viewer for the same side and troop type. The line shows
			// them as a health percent, with the last flag set for the defender.
			float initialCount = (!this.IsAttacker) ? this.BattleReport.DefenderTroopTypeInitCounts[index] : this.BattleReport.AttackerTroopTypeInitCounts[index];
			float aliveUnitCount = this.GroundBattleViewer.GetAliveUnitCount((!this.IsAttacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker, guiTroop.TroopType);
			component.Refresh(viewer, guiTroop, initialCount, aliveUnitCount, TroopLine.TroopCountFormat.HealthPercent, !this.IsAttacker);
		}
	}

	public Transform TroopLinePrefab;

	public AgeTransform TroopsTable;

	public AgePrimitiveImage FactionIcon;

	public AgePrimitiveImage[] ColoredImages;

	public AgeTransform EmpireNameGroup;

	public AgePrimitiveLabel EmpireNameLabel;
}
