/*
 * Fills a card with one empire's fleets, split into defenders and reinforcements. Bind copies the
 * given fleets, narrows the copy with DepartmentOfDefense.FilterDefenderFleets against the
 * empire's maximum command points, and treats every input fleet missing from the result as a
 * reinforcement. It then sets the leader title and portrait, fills one table of fleet lines per
 * list, and fits FleetsTable to its content so that RequiredHeight reports the new size. Bind must
 * run before Unbind or FirstDefenderGUID, because both lists stay null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class EmpireFleetCard : GuiBehaviour
{
	#region Editor
	// Toggle
	public AgeControlToggle Toggle;

	// Empire and Commander
	public AgePrimitiveLabel EmpireTitleLabel;
	public AgePrimitiveImage EmpireStillPortrait;
	public AnimatedPortraitDisplay EmpireAnimatedPortrait;

	// Fleets and garrisons
	public AgeTransform ScrollView;
	public AgeTransform Viewport;
	public AgeTransform FleetsTable;
	public AgeTransform DefendersTable;
	public AgeTransform ReinforcementTitle;
	public AgeTransform ReinforcementTable;

	// Line
	public Transform FleetLinePrefab;
	#endregion

	/// <summary>
	/// Null until the first Bind; Unbind empties both lists but keeps the list objects.
	/// </summary>
	private List<Fleet> defendersList = null;
	private List<Fleet> reinforcementList = null;

	#region Properties
	public GuiEmpire GuiEmpire
	{
		get;
		private set;
	}

	public GameEntityGUID FirstDefenderGUID
	{
		get 
		{
			// Returns GameEntityGUID.Zero when the defender filter left no fleet.
			if (this.defendersList.Count > 0)
			{
				return this.defendersList[0].GUID; 
			}

			return GameEntityGUID.Zero;
		}
	}

	public float RequiredHeight
	{
		// Only meaningful after Bind, which fits FleetsTable to its last visible child.
		get { return ScrollView.Y + FleetsTable.Height; }
	}
	#endregion

	#region Bind & Unbind
	public void Bind(GuiEmpire guiEmpire, List<Fleet> fleets)
	{
		this.Toggle.State = false;

		this.GuiEmpire = guiEmpire;

		this.defendersList = new List<Fleet>(fleets);
		DepartmentOfDefense.FilterDefenderFleets(null, this.defendersList, this.GuiEmpire.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));

		// Reinforcements are the input fleets that are not in the filtered defender list; for
		// example, five fleets of which the filter keeps three leave two reinforcements.
		this.reinforcementList = fleets.FindAll((Fleet garrison) => { return !this.defendersList.Contains(garrison); });

		// The title and both tables read the lists built above, so they must be filled after them.
		BindEmpire();
		FillDefenders();
		FillReinforcement();

		// Fitting runs after both tables are filled, so that the height covers their new lines.
		FleetsTable.FitToLastVisibleChildVertically();
		FleetsTable.ArrangeChildren();
	}

	public void Unbind()
	{
		UnbindAnimatedPortrait();

		this.defendersList.Clear();
		this.reinforcementList.Clear();
	}

	private void BindEmpire()
	{
		// The leader name is built from the defenders' GUIDs only, not from the reinforcements.
		GameEntityGUID[] defenders = new GameEntityGUID[this.defendersList.Count];
		for (int index = 0; index < defenders.Length; index++)
		{
			defenders[index] = this.defendersList[index].GUID;
		}

		this.EmpireTitleLabel.Text = this.GuiEmpire.GetLeaderName(defenders, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle");
		this.EmpireStillPortrait.Image = this.GuiEmpire.GetImage(this.GuiEmpire.IsMajor ? Gui.ImageSize.Leader : Gui.ImageSize.Large);

		BindAnimatedPortrait();
	}

	private void BindAnimatedPortrait()
	{
		// Releasing any earlier model first keeps a rebind from leaving the previous commander
		// bound.
		UnbindAnimatedPortrait();

		if (this.EmpireAnimatedPortrait != null)
		{
			// Try to get the 3D commander model instanciated for this faction
			GameObject commanderModel = this.GuiEmpire.GuiFaction.LoadModel(false);

			this.EmpireAnimatedPortrait.AgeTransform.Visible = (commanderModel != null);

			// If one is defined, bind it to the animated portrait display
			if (commanderModel != null)
			{
				this.EmpireAnimatedPortrait.Bind(commanderModel, null, true, true, null, null, null);
			}
		}

		// The still image shows only when there is no animated display or when no model was found
		// for it.
		this.EmpireStillPortrait.Visible = ((this.EmpireAnimatedPortrait == null) || !this.EmpireAnimatedPortrait.AgeTransform.Visible);
	}

	private void UnbindAnimatedPortrait()
	{
		if (this.EmpireAnimatedPortrait != null)
		{
			this.EmpireAnimatedPortrait.Unbind();
		}
	}

	private void FillDefenders()
	{
		this.DefendersTable.ReserveChildren(this.defendersList.Count, this.FleetLinePrefab, "Defender");
		this.DefendersTable.RefreshChildrenIList(this.defendersList, RefreshFleetLine);
		this.DefendersTable.ArrangeChildren();
	}

	private void FillReinforcement()
	{
		// The title and the table both hide when there are no reinforcements.
		this.ReinforcementTitle.Visible = (this.reinforcementList.Count > 0);
		this.ReinforcementTable.Visible = this.ReinforcementTitle.Visible;

		this.ReinforcementTable.ReserveChildren(this.reinforcementList.Count, this.FleetLinePrefab, "Reinforcement");
		this.ReinforcementTable.RefreshChildrenIList(this.reinforcementList, RefreshFleetLine);
		this.ReinforcementTable.ArrangeChildren();
	}

	/// <summary>
	/// Callback for RefreshChildrenIList: fetches the TargetFleetLine on each reserved child and
	/// binds it to a new GuiGarrison built around that entry.
	/// </summary>
	private void RefreshFleetLine(AgeTransform child, Garrison garrison, int index)
	{
		Cyrotor.Unity.Framework.TargetFleetLine fleetLine = child.GetComponent<Cyrotor.Unity.Framework.TargetFleetLine>();
		Gui.AssertNotNull(fleetLine);

		fleetLine.Bind(new GuiGarrison(garrison));
	}
	#endregion
}
