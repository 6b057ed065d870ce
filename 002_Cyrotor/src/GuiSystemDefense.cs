/*
 * Exposes a colonized system's defense and troop values to the GUI by forwarding them to a
 * GuiColonizedStarSystem.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

using UnityEngine;

public class GuiSystemDefense : GuiWrapper, ISystemDefenseProvider
{
	public GuiSystemDefense(ColonizedStarSystem colonizedStarSystem) : base("SystemDefense")
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		// The inner wrapper is created only for a system owned by the player empire; the members
		// below read it without a check, so they need such a system.
		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
		}
	}

	/// <summary>
	/// Changing this after construction does not rebuild GuiColonizedStarSystem.
	/// </summary>
	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }

	public override string TooltipClass
	{
		get
		{
			return "SystemDefense";
		}
	}

	public float DefenseStock
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseStock;
		}
	}

	public float DefenseMax
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseMax;
		}
	}

	public float DefenseNet
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseNet;
		}
	}

	public float DefenseRatio
	{
		get
		{
			return this.GuiColonizedStarSystem.DefenseRatio;
		}
	}

	public int GetTroopCount(GroundBattleTroopType troopType)
	{
		return this.GuiColonizedStarSystem.GetTroopCount(troopType);
	}

	public string FormatTroops()
	{
		return this.GuiColonizedStarSystem.FormatTroops();
	}
}
