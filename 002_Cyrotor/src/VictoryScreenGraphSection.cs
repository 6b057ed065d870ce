/*
 * Builds the statistics history section: one graph per empire, and one toggle per statistic listed
 * by the GUI element, each with a Y range worked out across all empires. Graphs must be bound
 * before figures, because binding a figure asks every graph to load its values. The selected
 * toggle then sets the Y axis and redraws every graph on that range. With one turn or fewer, only
 * a not-enough-data label is shown.
 */
using Cyrotor;
using Cyrotor.Collections;
using UnityEngine;

public class VictoryScreenGraphSection : GuiBehaviour
{
	public AgeTransform FigureTogglesTable;

	public Transform FigureTogglePrefab;

	public GuiRadioGroup FigureSelector;

	public AgeTransform HistorySection;

	public AgePrimitiveLabel NotEnoughDataLabel;

	public AgeTransform GraphsGroup;

	public Transform GraphsPrefab;

	public GuiGraphAxis XAxis;

	public GuiGraphAxis YAxis;

	private EndGameSummary endGameSummary;

	private VictoryScreenFigureToggle[] toggles;

	private VictoryScreenGraph[] graphsByEmpireIdx;

	/// <summary>
	/// Min and max per statistic, indexed like the toggles.
	/// </summary>
	private Pair<float, float>[] figureRangeByToggleIdx;

	private Pair<StaticString, Color>[] empireColors;

	public void Bind(EndGameSummary endGameSummary, VictoryScreenGuiElement guiElement)
	{
		this.endGameSummary = endGameSummary;
		// One turn or fewer cannot form a line, since each graph needs at least two points.
		this.NotEnoughDataLabel.Visible = (endGameSummary.TurnNb <= 1);
		this.HistorySection.Visible = !this.NotEnoughDataLabel.Visible;
		this.FigureTogglesTable.Visible = !this.NotEnoughDataLabel.Visible;
		if (endGameSummary.TurnNb > 1)
		{
			this.empireColors = new Pair<StaticString, Color>[endGameSummary.Empires.Length];
			for (int i = 0; i < endGameSummary.Empires.Length; i++)
			{
				OfflineEmpire offlineEmpire = endGameSummary.Empires[i];
				this.empireColors[i] = new Pair<StaticString, Color>(offlineEmpire.Name, offlineEmpire.Color);
			}
			this.XAxis.Setup(0f, endGameSummary.TurnNb);
			this.BindEmpireGraphs();
			this.BindFigures(guiElement);
			this.FigureSelector.Load();
			// The first statistic is shown by default.
			this.FigureSelector.CurrentSelection = 0;
			this.SetFigure(this.FigureSelector.CurrentSelection);
		}
		else
		{
			// Empty arrays turn HighlightEmpire into a no-op when there is no history.
			this.empireColors = new Pair<StaticString, Color>[0];
			this.graphsByEmpireIdx = new VictoryScreenGraph[0];
		}
	}

	public void Unbind()
	{
		// Each graph and toggle is unbound and its array dropped, so a later Bind starts from
		// scratch.
		if (this.graphsByEmpireIdx != null)
		{
			for (int i = 0; i < this.graphsByEmpireIdx.Length; i++)
			{
				this.graphsByEmpireIdx[i].Unbind();
			}
			this.graphsByEmpireIdx = null;
		}
		if (this.toggles != null)
		{
			for (int j = 0; j < this.toggles.Length; j++)
			{
				this.toggles[j].Unbind();
			}
			this.toggles = null;
		}
		this.FigureSelector.Unload();
		this.XAxis.Reset();
		this.YAxis.Reset();
	}

	/// <summary>
	/// Highlights the graph at that index and unhighlights the rest; an index outside the array
	/// unhighlights them all.
	/// </summary>
	public void HighlightEmpire(int empireIndex)
	{
		int i = 0;
		while (i < this.graphsByEmpireIdx.Length)
		{
			VictoryScreenGraph victoryScreenGraph = this.graphsByEmpireIdx[i];
			victoryScreenGraph.Highlighted = (i == empireIndex);
			i++;
		}
	}

	private void BindEmpireGraphs()
	{
		int i = this.endGameSummary.Empires.Length;
		this.graphsByEmpireIdx = new VictoryScreenGraph[i];
		this.GraphsGroup.ReserveChildren(i, this.GraphsPrefab, "Item");
		// BindGraph stores each graph at its empire's position in the Empires array.
		this.GraphsGroup.RefreshChildrenArray<OfflineEmpire>(this.endGameSummary.Empires, new AgeTransform.RefreshTableItem<OfflineEmpire>(this.BindGraph));
	}

	private void BindGraph(AgeTransform child, OfflineEmpire empire, int index)
	{
		VictoryScreenGraph component = child.GetComponent<VictoryScreenGraph>();
		component.Bind(empire, this.endGameSummary.EndGameSnapshot, this.endGameSummary.TurnNb);
		this.graphsByEmpireIdx[index] = component;
	}

	private void BindFigures(VictoryScreenGuiElement guiElement)
	{
		int statisticCount = guiElement.GameStatistics.Length;
		this.toggles = new VictoryScreenFigureToggle[statisticCount];
		this.figureRangeByToggleIdx = new Pair<float, float>[statisticCount];
		this.FigureTogglesTable.ReserveChildren(statisticCount, this.FigureTogglePrefab, "Item");
		this.FigureTogglesTable.RefreshChildrenArray<GameStatisticDefinition>(guiElement.GameStatistics, new AgeTransform.RefreshTableItem<GameStatisticDefinition>(this.BindFigure));
	}

	private void BindFigure(AgeTransform child, GameStatisticDefinition statistics, int index)
	{
		VictoryScreenFigureToggle component = child.GetComponent<VictoryScreenFigureToggle>();
		component.Bind(statistics.Name);
		this.toggles[index] = component;
		// The range starts at 0, so the axis always includes zero: empires spanning 10..50 and
		// 20..80 give 0..80, and all-negative values keep 0 as the top.
		float rangeMin = 0f;
		float rangeMax = float.MinValue;
		for (int i = 0; i < this.endGameSummary.Empires.Length; i++)
		{
			float empireMin = float.MaxValue;
			float empireMax = float.MinValue;
			this.graphsByEmpireIdx[i].AddFigure(statistics.Name, ref empireMin, ref empireMax);
			rangeMin = Mathf.Min(empireMin, rangeMin);
			rangeMax = Mathf.Max(empireMax, rangeMax);
		}
		this.figureRangeByToggleIdx[index] = new Pair<float, float>(rangeMin, rangeMax);
	}

	private void SetFigure(int figureIndex)
	{
		Pair<float, float> pair = this.figureRangeByToggleIdx[figureIndex];
		this.YAxis.Setup(pair.First, pair.Second);
		StaticString name = this.toggles[figureIndex].FigureName;
		for (int i = 0; i < this.graphsByEmpireIdx.Length; i++)
		{
			// Graphs are scaled to the min and max the Y axis holds after Setup, not to the stored
			// pair.
			this.graphsByEmpireIdx[i].SetCurrentFigure(name, this.YAxis.MinValue, this.YAxis.MaxValue);
		}
	}

	/// <summary>
	/// Selector callback: switches to the chosen statistic and plays a UI sound.
	/// </summary>
	private void OnToggleCb(int index)
	{
		this.SetFigure(index);
		Gui.PlaySound(2483945049u);
	}
}
