/*
 * Shows the Senate's next election: how many turns remain, which election actions the current
 * government allows, and a survey button whose cost comes from a registry formula. Load caches
 * every ElectionActionDefinition, and Bind stores the Senate and subscribes to end-turn state
 * changes. Refresh reads both of them, so Bind must come first. The button's Enable state doubles
 * as a once-per-turn flag. A click disables it, Turn_Begin re-enables it and re-checks
 * affordability, and Turn_Finished disables it with a not-in-main-turn tooltip.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NextElectionSidePanel : SidePanel
{
	public Senate Senate { get; private set; }

	public override void Load()
	{
		base.Load();
		// If the database is missing, electionActionDefinitions stays null and gets passed on as
		// null to the filter in Refresh.
		IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
		if (database != null)
		{
			this.electionActionDefinitions = database.GetValues();
		}
	}

	public override void Unload()
	{
		this.electionActionDefinitions = null;
		base.Unload();
	}

	public void Bind(Senate senate)
	{
		this.Senate = senate;
		this.EndTurnService = Services.GetService<IEndTurnService>();
	}

	public void Unbind()
	{
		this.Senate = null;
		this.EndTurnService = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		Senate.ElectionInfo nextElectionInfo = this.Senate.GetNextElectionInfo();
		// For example, with the election on turn 12 and the game on turn 9, the label shows 3. At
		// zero or below, the "next turn" text is used instead.
		int turnsBeforeElection = nextElectionInfo.Turn - Gui.Game.Turn;
		if (turnsBeforeElection > 0)
		{
			this.TurnsBeforeNextElectionLabel.Text = Gui.Localize("%TurnsBeforeNextElectionTitle", new object[]
			{
				nextElectionInfo.Turn - Gui.Game.Turn
			});
		}
		else
		{
			this.TurnsBeforeNextElectionLabel.Text = Gui.Localize("%TurnsBeforeNextElectionNextTurnTitle", new object[0]);
		}
		// Only the actions allowed by the Senate's government definition are listed. An empty
		// result shows the "none" label instead of the table.
		this.filteredActions = GovernmentItem.FilterElectionActionsOfGovernment(this.Senate.Government.Definition, this.electionActionDefinitions);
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
		this.ElectionActionsGroup.ArrangeChildren(false);
		// The survey button is refreshed before the content group is arranged, so its visibility
		// counts toward the panel height.
		this.RefreshSurveyButton();
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	/// <summary>
	/// Each toggle is forced off and disabled, so the table only displays the actions.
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
	/// Evaluates the survey cost formula against the player empire's simulation object. The formula
	/// is tokenized to reverse Polish notation only on the first call and cached in a static field
	/// shared by all instances, so later registry changes are not picked up. Any exception during
	/// evaluation is logged and the cost becomes 0.
	/// </summary>
	private float ComputeSurveyCost()
	{
		string value = Runtime.Registry.GetValue<string>(NextElectionSidePanel.SurveyCostFormulaRegistryKey);
		if (NextElectionSidePanel.surveyCostFormulaTokens == null)
		{
			NextElectionSidePanel.surveyCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
		object result;
		// The shared context is cleared and refilled under a lock, so one evaluation's
		// registration cannot leak into another's.
		lock (this.interpreterContext)
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register(InterpreterContext.ContextName, Gui.PlayerEmpire.SimulationObject);
			try
			{
				result = (float)Interpreter.Execute(NextElectionSidePanel.surveyCostFormulaTokens, this.interpreterContext);
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
				result = 0f;
			}
		}
		return (float)result;
	}

	private void RefreshSurveyButton()
	{
		// Governments whose definition name contains GovernmentWithoutSurvey hide the button
		// entirely and skip the cost computation.
		bool isSurveyAvailable = !this.Senate.Government.Definition.Name.ToString().Contains(NextElectionSidePanel.GovernmentWithoutSurvey);
		this.SurveyButton.Visible = isSurveyAvailable;
		// The tooltip data is released before new content is set below.
		this.SurveyButton.AgeTooltip.ReleaseData();
		if (isSurveyAvailable)
		{
			this.surveyCost = this.ComputeSurveyCost();
			this.SurveyLabel.Text = Gui.Localize("%SenateScreenSurveyLabelText", new object[]
			{
				this.surveyCost.ToString()
			});
			DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
			float empirePointStock = 0f;
			departmentOfTheTreasury.TryGetResourceStockValue(Gui.PlayerEmpire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out empirePointStock, false);
			// An enabled button is re-checked against the empire point stock. For example, a stock
			// of 40 against a cost of 50 disables it with a cannot-afford tooltip.
			if (this.SurveyButton.Enable)
			{
				bool canAffordSurvey = empirePointStock >= this.surveyCost;
				this.SurveyButton.Enable = canAffordSurvey;
				FailureInfo failureInfo = canAffordSurvey ? null : new FailureInfo(FailureFlags.CannotAffordEmpirePoints, this.surveyCost);
				this.SurveyButton.AgeTooltip.Content = Gui.FormatFailureInfo("%SenateScreenSurveyTooltip", failureInfo);
			}
			else
			{
				// A button that is already disabled keeps that state and gets the once-per-turn
				// failure tooltip.
				FailureInfo onceFailureInfo = this.SurveyButton.Enable ? null : new FailureInfo(FailureFlags.OnlyOncePerTurn, this.surveyCost);
				this.SurveyButton.AgeTooltip.Content = Gui.FormatFailureInfo("%SenateScreenSurveyTooltip", onceFailureInfo);
			}
		}
	}

	private void OnSurveyCb(object sender = null)
	{
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
		// The survey coroutine runs to completion before the payment order is posted.
		Cyrotor.Coroutine coroutine = Cyrotor.Coroutine.StartCoroutine(departmentOfDomesticAffairs.StartSurveyElectionProcess(), null);
		coroutine.RunUntilIsFinished();
		// The charge is the surveyCost computed by the last RefreshSurveyButton, posted as a
		// negative transfer of empire points.
		OrderTransferResource order = new OrderTransferResource(Gui.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -this.surveyCost);
		Gui.GetActivePlayerController().PostOrder(order);
		this.SurveyButton.Enable = false;
		this.hasClickedThisTurn = true;
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		// Moves the GameClientStateChange subscription from the old service to the new one.
		// Setting it to null in Unbind detaches it.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.SurveyButton.Enable = true;
			this.RefreshSurveyButton();
		}
		if (e.GameClientStateType == typeof(GameClientState_Turn_Finished))
		{
			this.SurveyButton.Enable = false;
			FailureInfo failureInfo = new FailureInfo(FailureFlags.NotInStateTurnMain, new object[0]);
			this.SurveyButton.AgeTooltip.Content = Gui.FormatFailureInfo("%SenateScreenSurveyTooltip", failureInfo);
		}
	}

	public AgePrimitiveLabel TurnsBeforeNextElectionLabel;

	public AgeTransform ElectionActionsGroup;

	public AgePrimitiveLabel ElectionActionsNoneLabel;

	public AgeTransform ElectionActionsTable;

	public Transform ElectionActionPrefab;

	public AgeTransform SurveyButton;

	public AgePrimitiveLabel SurveyLabel;

	/// <summary>
	/// Registry path of the survey cost formula string read by ComputeSurveyCost.
	/// </summary>
	private static readonly StaticString SurveyCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/SurveyCostFormula";

	private static readonly StaticString GovernmentWithoutSurvey = "Dictatorship";

	/// <summary>
	/// Token cache shared by every instance and filled only once.
	/// </summary>
	private static object[] surveyCostFormulaTokens;

	private ElectionActionDefinition[] electionActionDefinitions;

	private List<ElectionActionDefinition> filteredActions;

	private float surveyCost;

	private IEndTurnService privateEndTurnService;

	private bool hasClickedThisTurn;

	private InterpreterContext interpreterContext = new InterpreterContext();
}
