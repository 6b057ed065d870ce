/// <summary>
/// Draws price history curves for the rows currently visible in a buyable items table, with
/// labelled turn and value axes. Bind supplies the empire and the table and reads the history span
/// from the trading management service. SpecificUpdate watches the table's scroll position and
/// marks the panel dirty when it moves. Refresh then recomputes the turn window and value range
/// over the visible items and builds one curve per item plus both axes, or shows the no-data group
/// instead. OnSelectedItemChanged only re-evaluates highlighting on the existing curves.
/// </summary>
public class TradableHistoryCurvesPanel : GuiPanel {
	#region Editor properties
	public UnityEngine.Transform TradableHistoryCurvePrefab;

	public AgeTransform TradableHistoryCurvesContainer;

	public AgeTransform NoDataAvailableGroup;

	public UnityEngine.Transform TradableHistoryStepXPrefab;

	public AgeTransform TradableHistoryStepXTable;

	public UnityEngine.Transform TradableHistoryStepYPrefab;

	public AgeTransform TradableHistoryStepYTable;
	#endregion

	#region Dynamic properties
	public TradableHistoryCurvesPanel() {
	}
	#endregion
	#region Dynamic properties
	/// <summary>
	/// Scroll position of the table at the last refresh request, compared each frame in
	/// SpecificUpdate.
	/// </summary>
	private float lastVirtualAreaPositionY;

	/// <summary>
	/// Minimum scroll change, in virtual area units, that triggers a new refresh.
	/// </summary>
	private readonly float virtualAreaPositionChangedSensibility = 2f;

	/// <summary>
	/// Buyables whose rows exist in the table at the last Refresh; one curve per entry.
	/// </summary>
	private System.Collections.Generic.List<GuiBuyable> visibleGuiBuyables = new System.Collections.Generic.List<GuiBuyable>();

	/// <summary>
	/// Base spacing between axis labels before upscaling; RealStepWidth and RealStepHeight multiply
	/// these by the current upscale factor.
	/// </summary>
	private float privateStepWidth = 24f;

	private float privateStepHeight = 16f;

	/// <summary>
	/// A value of -1 in this field or the next one means there is no data to plot.
	/// </summary>
	private float minValue = -1f;

	private float maxValue = -1f;

	private int minTurn = -1;

	private int maxTurn = -1;

	/// <summary>
	/// Number of past turns plotted; -1 until Bind reads it.
	/// </summary>
	private int tradableHistorySpanTurnCount = -1;

	private GuiEmpire InspectedGuiEmpire { get; set; }

	private GuiTable BuyableItemsGuiTable { get; set; }

	private float RealStepWidth {
		get {
			return this.privateStepWidth * AgeUtils.CurrentUpscaleFactor();
		}
	}

	private float RealStepHeight {
		get {
			return this.privateStepHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}
	#endregion

	#region Load/Unload
	public override void Load() {
		base.Load();
		// Loading the panel shows it immediately.
		this.Show(true);
	}

	public override void Unload() {
		this.Hide(true);
		base.Unload();
		// Unbind runs after the panel is hidden and unloaded, clearing the table and empire
		// references.
		this.Unbind();
	}
	#endregion

	#region Bind/Unbind
	public void Bind(GuiEmpire inspectedGuiEmpire, GuiTable buyableItemsGuiTable) {
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.BuyableItemsGuiTable = buyableItemsGuiTable;

		var tradingManagementService = Cyrotor.Unity.Framework.Services.GetService<ITradingManagementService>();
		// The span property is rounded to whole turns; it sets both the turn window and the number
		// of points per curve.
		this.tradableHistorySpanTurnCount = UnityEngine.Mathf.RoundToInt(tradingManagementService.SimulationObject.GetPropertyValue(SimulationProperties.Marketplace.TradableHistorySpanTurnCount));
	}

	public void Unbind() {
		this.InspectedGuiEmpire = null;
		this.BuyableItemsGuiTable = null;
		// The dirty flag is cleared along with the references.
		this.Dirty = false;
	}
	#endregion

	#region Callbacks
	public void OnSelectedItemChanged() {
		// Curves are reused as they stand; only visibility and highlight are updated, and only
		// when curves are shown.
		if (this.TradableHistoryCurvesContainer.Visible == true && this.visibleGuiBuyables.Count > 0) {
			this.TradableHistoryCurvesContainer.RefreshChildrenIList<GuiBuyable>(this.visibleGuiBuyables, this.RefreshTradableHistoryCurve);
		}
	}
	#endregion

	#region Private dynamic editor properties
	protected override void SpecificUpdate() {
		base.SpecificUpdate();
		if (this.BuyableItemsGuiTable != null) {
			var buyableHistoryYPosition = this.BuyableItemsGuiTable.LinesScrollView.VirtualArea.Y;
			// E.g. last position 100: moving to 101.5 does nothing, while moving to 103 stores 103
			// and marks the panel dirty.
			if (this.BuyableItemsGuiTable.LinesTable.GetVisibleChildrenCount() > 0
				&& UnityEngine.Mathf.Abs(this.lastVirtualAreaPositionY - buyableHistoryYPosition) > this.virtualAreaPositionChangedSensibility) {
				this.lastVirtualAreaPositionY = buyableHistoryYPosition;
				this.Dirty = true;
			}
		}
	}

	protected override void Refresh() {
		base.Refresh();

		this.maxTurn = Gui.Game.Turn;
		// E.g. turn 12 with a span of 10 gives turns 2 to 12; turn 3 with the same span clamps the
		// start to 0.
		this.minTurn = UnityEngine.Mathf.Clamp(this.maxTurn - this.tradableHistorySpanTurnCount, 0, this.maxTurn);

		this.visibleGuiBuyables.Clear();
		// Items are taken from the rows under the table, so only those rows get curves.
		var linesGuiTableLineBuyables = this.BuyableItemsGuiTable.GetComponentsInChildren<GuiTableLineBuyable>();
		for (int i = 0, count = linesGuiTableLineBuyables.Length; i < count; i++) {
			var guiTradable = linesGuiTableLineBuyables[i].GuiTradable as GuiBuyable;
			if (guiTradable != null) {
				this.visibleGuiBuyables.Add(guiTradable);
			}
		}

		if (this.visibleGuiBuyables.Count > 0) {
			// Only snapshots from minTurn onward count toward the value range.
			this.minValue = float.MaxValue;
			this.maxValue = 0.0f;
			foreach (var guiBuyable in this.visibleGuiBuyables) {
				foreach (var tradableSnapshot in guiBuyable.History) {
					if (tradableSnapshot.Turn >= this.minTurn) {
						if (tradableSnapshot.Value < minValue) {
							this.minValue = tradableSnapshot.Value;
						}
						if (tradableSnapshot.Value > maxValue) {
							this.maxValue = tradableSnapshot.Value;
						}
					}
				}
			}
		} else {
			this.minValue = -1;
			this.maxValue = -1;
		}
		// With no items, or a window of zero turns such as on turn 0, the no-data group is shown.
		// This also keeps the turn width used as a divisor in BindTradableHistoryCurve from being
		// zero.
		if (this.minValue < 0 || this.maxValue < 0 || this.maxTurn - this.minTurn == 0) {
			this.NoDataAvailableGroup.Visible = true;
			this.TradableHistoryCurvesContainer.Visible = false;
			this.TradableHistoryStepXTable.Visible = false;
			this.TradableHistoryStepYTable.Visible = false;
		} else {
			this.NoDataAvailableGroup.Visible = false;
			this.TradableHistoryCurvesContainer.Visible = true;
			this.TradableHistoryStepXTable.Visible = true;
			this.TradableHistoryStepYTable.Visible = true;

			this.TradableHistoryCurvesContainer.ReserveChildren(this.visibleGuiBuyables.Count, this.TradableHistoryCurvePrefab, "TradableHistoryCurve");
			this.TradableHistoryCurvesContainer.RefreshChildrenIList<GuiBuyable>(this.visibleGuiBuyables, this.BindTradableHistoryCurve);

			// The turn axis labels run from one past minTurn to one past maxTurn; the value axis
			// spans the computed range.
			this.RefreshTradableHistorySteps(this.TradableHistoryStepXTable, this.TradableHistoryStepXPrefab, this.minTurn + 1, this.maxTurn + 1, TradableHistoryStep.Axis.X);
			this.RefreshTradableHistorySteps(this.TradableHistoryStepYTable, this.TradableHistoryStepYPrefab, this.minValue, this.maxValue, TradableHistoryStep.Axis.Y);
		}
	}

	private void BindTradableHistoryCurve(AgeTransform tableItem, GuiBuyable guiBuyable, int index) {
		var tradableHistoryCurve = tableItem.GetComponent<TradableHistoryCurve>();
		if (tradableHistoryCurve != null) {
			// Each curve gets span plus one points, walked back from the newest snapshot. When the
			// history is shorter, the index clamps at 0 and the oldest snapshot repeats.
			var valueCount = this.tradableHistorySpanTurnCount + 1;

			var values = new UnityEngine.Vector2[valueCount];
			if (guiBuyable.History.Count > 0) {
				for (var k = 0; k < valueCount; k++) {
					var historyIndex = UnityEngine.Mathf.Clamp(guiBuyable.History.Count - 1 - k, 0, guiBuyable.History.Count - 1);
					var tradableSnapshot = guiBuyable.History[historyIndex];
					var x = (float)(this.maxTurn - this.minTurn);
					// Turns map to 0 to 1 across the window and values to 0 to 1 across the range,
					// or to 0.5 when the range is flat. E.g. window 2 to 12, range 20 to 40, and a
					// snapshot at turn 7 with value 30 give (0.5, 0.5).
					var x1 = (1.0f / x) * (tradableSnapshot.Turn - this.minTurn);
					var y1 = this.maxValue > this.minValue ? (tradableSnapshot.Value - this.minValue) / (this.maxValue - this.minValue) : 0.5f;
					// The newest snapshot goes last, so the points run oldest to newest.
					values[valueCount - 1 - k] = new UnityEngine.Vector2(x1, y1);
				}

				tradableHistoryCurve.Bind(guiBuyable, values);
				tradableHistoryCurve.AgeTransform.Enable = this.CheckIfCurveHighlighted(guiBuyable);
			} else {
				// An item without history gets an unbound curve.
				tradableHistoryCurve.Unbind();
			}
		}
	}

	private void RefreshTradableHistoryCurve(AgeTransform tableItem, GuiBuyable guiBuyable, int index) {
		var tradableHistoryCurve = tableItem.GetComponent<TradableHistoryCurve>();
		if (tradableHistoryCurve != null) {
			if (guiBuyable != null && guiBuyable.Tradable != null) {
				tradableHistoryCurve.AgeTransform.Visible = true;
				tradableHistoryCurve.AgeTransform.Enable = this.CheckIfCurveHighlighted(guiBuyable);
			} else {
				tradableHistoryCurve.AgeTransform.Visible = false;
			}
		}
	}

	private bool CheckIfCurveHighlighted(GuiBuyable guiBuyable) {
		if (this.BuyableItemsGuiTable != null) {
			// With no selected line every curve is highlighted; otherwise only the curve whose
			// tradable UID matches the selected line is. Without a table, none is.
			if (this.BuyableItemsGuiTable.SelectedLine == null) {
				return true;
			}
			var tradableItem = this.BuyableItemsGuiTable.SelectedLine as ITradableItem;
			if (tradableItem != null) {
				var guiBuyableToCompare = tradableItem.GuiTradable as GuiBuyable;
				if (guiBuyableToCompare != null && guiBuyableToCompare.Tradable.UID == guiBuyable.Tradable.UID) {
					return true;
				}
			}
		}
		return false;
	}

	private void RefreshTradableHistorySteps(AgeTransform table, UnityEngine.Transform prefab, float min, float max, TradableHistoryStep.Axis axis) {
		int maxStepCount = 0;
		if (axis == TradableHistoryStep.Axis.X) {
			// Counts how many labels fit along the axis at the upscaled spacing.
			maxStepCount = UnityEngine.Mathf.FloorToInt(table.Width / this.RealStepWidth);
		} else {
			maxStepCount = UnityEngine.Mathf.FloorToInt(table.Height / this.RealStepHeight);
		}

		var availableStepsCount = UnityEngine.Mathf.CeilToInt(max) - UnityEngine.Mathf.FloorToInt(min);
		// The step count is capped at one less than what fits, and the labels are evenly spaced
		// from min. E.g. turns 3 to 13 on a width of 120 with spacing 24 allow 5 labels, giving 4
		// steps of 2.5: 3, 5.5, 8, 10.5, 13. A step count of 0 yields one label at min, and a
		// negative count yields none.
		var stepsCount = UnityEngine.Mathf.Min(availableStepsCount, maxStepCount - 1);
		var steps = new System.Collections.Generic.List<float>();
		var delta = stepsCount > 0 ? (float)availableStepsCount / stepsCount : 0f;
		for (var i = 0; i <= stepsCount; i++) {
			steps.Add(min + (i * delta));
		}

		table.ReserveChildren(steps.Count, prefab, "TradableHistoryStep");
		table.RefreshChildrenIList<float>(steps, this.BindTradableHistoryStep);
		table.ArrangeChildren(false);
	}

	private void BindTradableHistoryStep(AgeTransform tableItem, float value, int index) {
		var tradableHistoryStep = tableItem.GetComponent<TradableHistoryStep>();
		if (tradableHistoryStep != null) {
			// Each label widget receives its axis value.
			tradableHistoryStep.Bind(value);
		}
	}
	#endregion
}
