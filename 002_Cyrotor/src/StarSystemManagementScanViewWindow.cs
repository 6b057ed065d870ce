/*
 * Scan-view window for one colonized star system of the player's empire. It shows planet labels,
 * neighbour counts, an optional hero panel, and a trading section with either a structure badge or
 * an output pie, plus a current-versus-potential trade rating. Showing the window calls
 * OnPlayerEmpireChanged, which looks up the system at the focused node and binds it. Binding marks
 * the window dirty, so Refresh rebuilds the trading section; hiding unbinds the labels and the
 * hero panel. Trade scores come from three registry formulas, tokenized once and evaluated against
 * one shared interpreter context.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Path;

public class StarSystemManagementScanViewWindow : GuiLayeredScanViewWindow
{
	/// <summary>
	/// The order here pairs each trading resource with an output sector and its GUI element, and
	/// the length sizes the three trading arrays below.
	/// </summary>
	private static readonly StaticString[] TradingResourcesProperties = new StaticString[]
	{
		SimulationProperties.StarSystem.TradingRouteIncomeGrowth,
		SimulationProperties.StarSystem.TradingRouteIncomeProduction,
	};

	public AgeTransform TradingGroup;

	public AgeTransform OutputGroup;
	public AgeTransform TradingStructureGroup;
	public AgePrimitiveImage TradingStructureIcon;
	public AgePrimitiveLabel TradingStructureLabel;
	public AgePrimitiveLabel NeighborsCountLabel;
	public StarSystemManagementScanViewItemRating TradeRating;
	public AgeTransform OutputSectorGroup;
	public Transform OutputSectorPrefab;
	public AgePrimitiveLabel LeftOutputLabel;
	public AgePrimitiveLabel RightOutputLabel;

	/// <summary>
	/// Passed to each planet label when it is bound.
	/// </summary>
	public float PlanetRadiusFactor = 0.065f;
	public Transform PlanetLabelPrefab;
	public AgeTransform PlanetLabelsGroup;

	public StarSystemManagementScanViewHeroPanel HeroPanel;

	/// <summary>
	/// Reverse-Polish token lists that InitializeFormulasIFN fills on first use; null means not yet
	/// loaded.
	/// </summary>
	private object[] tradingLocalCurrentScoreFormula;
	private object[] tradingLocalPotentialScoreFormula;
	private object[] tradingQualityScoreFormula;
	/// <summary>
	/// Thresholds that are bound to TradeRating once, when first read.
	/// </summary>
	private float[] tradingQualityScoreRatings;

	private ColonizedStarSystem inspectedSystem;
	private GuiColonizedStarSystem guiInspectedSystem;

	/// <summary>
	/// CountNeighbours fills these during Bind, Unbind resets them, and RefreshTrading displays
	/// them.
	/// </summary>
	private int nodeNeighboursCount;
	private int colonyNeighboursCount;

	private StarSystemManagementScanViewFidsiSector[] tradingOutputSectors = new StarSystemManagementScanViewFidsiSector[TradingResourcesProperties.Length];
	private ExtendedGuiElement[] tradingOutputGuiElement = new ExtendedGuiElement[TradingResourcesProperties.Length];
	private float[] tradingOutputTmp = new float[TradingResourcesProperties.Length];

	/// <summary>
	/// Reused for every formula evaluation, so each use clears or registers its keys first.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();

	public override bool HandleInput(StaticString inputAction)
	{
		// Base handling comes first; only an unconsumed Next or Previous action cycles to another
		// star system.
		if (base.HandleInput(inputAction))
		{
			return true;
		}
		if (inputAction == InputAction.Next || inputAction == InputAction.Previous)
		{
			IViewService viewService = Services.GetService<IViewService>();
			return StarSystemScreen.CycleStarSystemHelper(viewService, this.inspectedSystem, inputAction == InputAction.Next);
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		// The base load completes before the hero panel loads, because that panel reads this
		// window's scan-view element.
		yield return base.Load();

		this.HeroPanel.Load(this);

		// Same pattern as the hero panel: children are created, collected and matched to
		// properties by index. They start hidden until RefreshTradingOutput draws them.
		this.OutputSectorGroup.ReserveChildren(TradingResourcesProperties.Length, this.OutputSectorPrefab, "Item");
		this.tradingOutputSectors = this.OutputSectorGroup.GetComponentsInChildren<StarSystemManagementScanViewFidsiSector>();
		for (int i = 0; i < TradingResourcesProperties.Length; i++)
		{
			ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(TradingResourcesProperties[i]);
			StarSystemManagementScanViewFidsiSector fidsiSector = this.tradingOutputSectors[i];
			this.tradingOutputGuiElement[i] = guiElement;
			fidsiSector.Color = guiElement != null ? guiElement.Color : Color.gray;
			fidsiSector.AgeTransform.Visible = false;
		}

		// The icon is looked up only when the rating has an icon slot; a missing "Trading" group
		// or "TradeQuality" item leaves it without an image.
		if (this.TradeRating.Icon != null)
		{
			ScanViewCaptionItemGuiElement itemGuiElement = null;
			ScanViewWindowGuiElement windowGuiElement = this.ScanViewGuiElement;
			if (windowGuiElement != null)
			{
				ScanViewCaptionGroupGuiElement captionGuiElement = windowGuiElement.FindGroup("Trading");
				if (captionGuiElement != null)
				{
					itemGuiElement = captionGuiElement.FindItem("TradeQuality");
				}
			}
			this.TradeRating.Icon.Image = (itemGuiElement != null) ? Gui.GetTexture(itemGuiElement, Gui.ImageSize.Small, null) : null;
		}
	}

	protected override void Unload()
	{
		// The hero panel is unloaded before the base window, which also clears its client
		// reference.
		this.HeroPanel.Unload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Reuses the empire-change path, so the focused system is bound each time the window
		// starts showing.
		this.OnPlayerEmpireChanged(Gui.PlayerEmpire);
	}
	
	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.Unbind();
	}

	protected override void Refresh()
	{
		base.Refresh();
		RefreshTrading();
	}

	protected override void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		base.OnPlayerEmpireChanged(playerEmpire);
		// Nothing is bound without an inspected empire and a focused node, and in that case the
		// window is not marked dirty either.
		if (this.InspectedEmpire == null || Gui.GuiGameWindowService.FocusedStarSystemNode == null)
		{
			return;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		ColonizedStarSystem colonizedStarSystem;
		// The lookup uses the player empire passed in and the focused node's position; if no
		// colonized system is there, the previous binding stays.
		if (colonizedStarSystemRepositoryService.TryGetValue(playerEmpire, Gui.GuiGameWindowService.FocusedStarSystemNode.NodePosition, out colonizedStarSystem))
		{
			this.Bind(colonizedStarSystem);
		}
		this.Dirty = true;
	}

	private bool CanPerformTransition()
	{
		IViewService viewService = Services.GetService<IViewService>();

		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		// Returns false only while the current view is a galaxy view with a running level
		// transition; any other view allows the move.
		if (galaxyView != null && galaxyView.GalaxyViewLevelTransitionCurrent != null && galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning)
		{
			return false;
		}

		return true;
	}
	
	private void OnMoveToNextSystemCb(bool next)
	{
		if (this.CanPerformTransition())
		{
			Empire empire = this.inspectedSystem.Empire;
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior == null)
			{
				return;
			}
			var colonizedStarSystems = departmentOfTheInterior.ColonizedStarSystems;
			int index = colonizedStarSystems.IndexOf(this.inspectedSystem);
			// Wraps around. With 4 systems, index 3 goes to 0, and a system missing from the list
			// gives index -1, which also goes to 0.
			int nextIndex = (index + 1) % colonizedStarSystems.Count;

			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizedStarSystems[nextIndex].Node.GUID);
			Gui.PlaySound(17017813u);
		}
	}

	/// <summary>
	/// Callback that RefreshChildrenIList calls once per planet.
	/// </summary>
	private void BindPlanetLabel(AgeTransform child, Planet planet, int index)
	{
		PlanetLabel_SystemManagementScanView component = child.GetComponent<PlanetLabel_SystemManagementScanView>();
		Gui.Assert(component != null);
		
		component.BindPlanet(planet, this.PlanetRadiusFactor);

		component.Show();
	}

	private void CountNeighbours()
	{
		this.colonyNeighboursCount = 0;
		this.nodeNeighboursCount = 0;

		// Both counts are taken as seen by the inspected empire; the label shows the colony count
		// first, then the node count.
		foreach (GameNode gameNode in this.inspectedSystem.Node.GetNeighbours(this.InspectedEmpire))
		{
			this.nodeNeighboursCount++;
		}
		foreach (ColonizedStarSystem colonizedStarSystem in this.inspectedSystem.GetNeighbours(this.InspectedEmpire))
		{
			this.colonyNeighboursCount++;
		}
	}

	private void Bind(ColonizedStarSystem colonizedStarSystem)
	{
    	// Unbinding first hides the old planet labels and the hero panel, so a system without a
    	// hero keeps the panel hidden.
    	this.Unbind();

		if (colonizedStarSystem != null)
		{
			this.inspectedSystem = colonizedStarSystem;
			this.guiInspectedSystem = new GuiColonizedStarSystem(this.inspectedSystem);

			if (colonizedStarSystem.AssignedHero != null)
			{
				// The panel is bound, laid out and centered before it is shown.
				this.HeroPanel.Bind(this.guiInspectedSystem);
				this.HeroPanel.AgeTransform.ArrangeChildren();
				this.HeroPanel.AgeTransform.CenterOnParentHorizontally();
				this.HeroPanel.Show();
			}


			this.CountNeighbours();
			// Ensures one label child per planet before binding them in planet order.
			this.PlanetLabelsGroup.ReserveChildren(this.inspectedSystem.Node.Planets.Count, this.PlanetLabelPrefab, "SystemMgmtScanView_PlanetLabel");
			this.PlanetLabelsGroup.RefreshChildrenIList(this.inspectedSystem.Node.Planets, this.BindPlanetLabel);

			// Marks the window so that the next Refresh rebuilds the trading section for this
			// system.
			this.Dirty = true;
		}
		else
		{
			Gui.LogError("[StarSystemManagementScanView] Trying to bound to a null system");
		}
	}

	private void Unbind()
	{
		// Every child is hidden and unbound, including spares left beyond the current planet count
		// by a larger system.
		for (int i = 0; i < this.PlanetLabelsGroup.Children.Count; i++)
		{
			PlanetLabel component = this.PlanetLabelsGroup.Children[i].GetComponent<PlanetLabel>();
			if (component != null)
			{
				component.Hide(true);
				component.UnbindPlanet();
			}
		}

		this.colonyNeighboursCount = 0;
		this.nodeNeighboursCount = 0;

		this.HeroPanel.Hide(true);
		this.HeroPanel.Unbind();
	}

	private void RefreshTrading()
	{
		this.NeighborsCountLabel.Text = Gui.Localize("%SystemManagementScanViewNeighboursCountDescription", this.colonyNeighboursCount, this.nodeNeighboursCount);

		this.TradingStructureIcon.Image = null;
		this.TradingStructureLabel.Text = string.Empty;

		// Takes the first trade company headquarters or subsidiary among the system's
		// improvements; the loop stops at the first match.
		ReadOnlyCollection<Improvement> improvements = this.inspectedSystem.AllImprovements;
		for (int i = improvements.Count, index = 0; index < i; index++)
		{
			StarSystemImprovement improvement = improvements[index] as StarSystemImprovement;
			if (improvement != null)
			{
				StarSystemImprovementDefinition definition = improvement.StarSystemImprovementDefinition;
				if (definition is TradeCompanyHeadquartersStarSystemImprovementDefinition || definition is TradeCompanySubsidiaryStarSystemImprovementDefinition)
				{
					this.TradingStructureIcon.Image = Gui.GetTexture(definition.Name, Gui.ImageSize.Medium, null);
					this.TradingStructureLabel.Text = Gui.GetAltTitle(definition.Name);
					break;
				}
			}
		}

		// The structure badge and the output pie are exclusive, and the choice follows whether a
		// texture was set, not merely whether a structure was found.
		this.TradingStructureGroup.Visible = this.TradingStructureIcon.Image != null;
		this.OutputGroup.Visible = !this.TradingStructureGroup.Visible;

		if (this.OutputGroup.Visible)
		{
			this.RefreshTradingOutput();
		}

		// The trade rating is refreshed whichever of the two is shown.
		this.RefreshTradingScore();
		
		// Layout runs last so it takes the visibility changes above into account.
		this.TradingGroup.ArrangeChildren();
		this.TradingGroup.CenterOnParentHorizontally();
	}

	/// <summary>
	/// Loads and tokenizes each formula only while its field is still null, so later refreshes
	/// reuse the tokens.
	/// </summary>
	private void InitializeFormulasIFN()
	{
		if (this.tradingLocalCurrentScoreFormula == null)
		{
			string formula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingLocalCurrentScore");
			this.tradingLocalCurrentScoreFormula = Interpreter.TokenizeToReversePolishNotation(formula);
		}

		if (this.tradingLocalPotentialScoreFormula == null)
		{
			string formula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingLocalPotentialScore");
			this.tradingLocalPotentialScoreFormula = Interpreter.TokenizeToReversePolishNotation(formula);
		}

		if (this.tradingQualityScoreFormula == null)
		{
			string formula = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingQualityScore");
			this.tradingQualityScoreFormula = Interpreter.TokenizeToReversePolishNotation(formula);
		}

		if (this.tradingQualityScoreRatings == null)
		{
			// The thresholds are read and bound once; later calls skip this block because the
			// field is then set.
			this.tradingQualityScoreRatings = Runtime.Registry.GetArrayValue<float>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingQualityScoreRatings", "0;428;856;1284;1712");

			this.TradeRating.Bind(this.tradingQualityScoreRatings);
		}
	}

	private void RefreshTradingScore()
	{
		this.InitializeFormulasIFN();

		// Clearing drops values left by the previous refresh before the inspected system is
		// registered.
		this.interpreterContext.Clear();

		StaticString contextKeyColonizedStarSystem = "ColonizedStarSystem";
		StaticString contextKeyLocalScore = "LocalScore";
		StaticString contextKeyNeighboursScore = "NeighboursScore";

		this.interpreterContext.Register(contextKeyColonizedStarSystem, this.inspectedSystem.SimulationObject);

		// Each cast unboxes the interpreter result, so every formula must yield a boxed float.
		float localScoreCurrent = (float)Interpreter.Execute(this.tradingLocalCurrentScoreFormula, this.interpreterContext);
		float localScorePotential = (float)Interpreter.Execute(this.tradingLocalPotentialScoreFormula, this.interpreterContext);
		
		float neighboursScoreCurrent = 0f;
		float neighboursScorePotential = 0f;

		// Neighbour scores are sums of the same two local formulas, evaluated with each neighbour
		// registered in turn under the system key.
		foreach (ColonizedStarSystem starSystem in this.inspectedSystem.GetNeighbours(this.InspectedEmpire))
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register(contextKeyColonizedStarSystem, starSystem.SimulationObject);

			neighboursScoreCurrent += (float)Interpreter.Execute(this.tradingLocalCurrentScoreFormula, this.interpreterContext);
			neighboursScorePotential += (float)Interpreter.Execute(this.tradingLocalPotentialScoreFormula, this.interpreterContext);
		}

		// The quality formula runs twice with the same key names: first with the current local and
		// neighbour scores, then with the potential ones. This gives the two values that the
		// rating compares.
		this.interpreterContext.Register(contextKeyLocalScore, localScoreCurrent);
		this.interpreterContext.Register(contextKeyNeighboursScore, neighboursScoreCurrent);
		float scoreCurrent = (float)Interpreter.Execute(this.tradingQualityScoreFormula, this.interpreterContext);

		this.interpreterContext.Register(contextKeyLocalScore, localScorePotential);
		this.interpreterContext.Register(contextKeyNeighboursScore, neighboursScorePotential);
		float scorePotential = (float)Interpreter.Execute(this.tradingQualityScoreFormula, this.interpreterContext);

		this.TradeRating.Refresh(scoreCurrent, scorePotential);
	}

	private void RefreshTradingOutput()
	{
		// The trading output bonus scales both resources; at or below float.Epsilon the loop is
		// skipped, the sum stays 0 and the pie is hidden.
		float bonus = this.inspectedSystem.GetPropertyValue(SimulationProperties.StarSystem.TradingRoutesSystemOutputBonus);
		float sum = 0f;

		if (bonus > float.Epsilon)
		{
			for (int i = 0; i < TradingResourcesProperties.Length; i++)
			{
				float value = this.inspectedSystem.GetPropertyValue(TradingResourcesProperties[i]) * bonus;
				sum += value;
				this.tradingOutputTmp[i] = value;
			}
		}

		// Hides the group again when the scaled outputs total nothing, even though RefreshTrading
		// had made it visible.
		this.OutputGroup.Visible = sum > float.Epsilon;
		if (this.OutputGroup.Visible)
		{
			float angle = 0f;

			this.LeftOutputLabel.Text = string.Empty;
			this.RightOutputLabel.Text = string.Empty;

			for (int i = 0; i < TradingResourcesProperties.Length; i++)
			{
				var fidsiSector = this.tradingOutputSectors[i];

				float minAngle = angle;
				// Example: growth 20, production 10 and a bonus of 0.5 give 10 and 5, a total of
				// 15. The sectors then span 0–240 and 240–360, with midpoints 120 (right label)
				// and 300 (left label).
				angle += this.tradingOutputTmp[i] / sum * 360f;
				float maxAngle = angle;

				fidsiSector.Refresh(minAngle, maxAngle);

				if (fidsiSector.AgeTransform.Visible)
				{
					float midAngle = (minAngle + maxAngle) * 0.5f;
					string outputLine = this.tradingOutputTmp[i].ToString(1, false, false) + " " + Gui.GetSymbolString(this.tradingOutputGuiElement[i], true);
					if (midAngle < 180f)
					{
						if (!string.IsNullOrEmpty(this.RightOutputLabel.Text))
						{
							this.RightOutputLabel.Text += "\n";
						}
						this.RightOutputLabel.Text += outputLine;
					}
					else
					{
						if (!string.IsNullOrEmpty(LeftOutputLabel.Text))
						{
							outputLine += "\n";
						}
						// Left lines are prepended, matching the label order of the hero panel.
						this.LeftOutputLabel.Text = outputLine + this.LeftOutputLabel.Text;
					}
				}
			}
		}
	}
}
