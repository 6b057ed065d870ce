/*
 * Draws two polylines over the turn timeline for one colonized star system: the player empire's
 * known-system count for each turn, and that system's rank read under the player empire's index
 * for each turn since it first had one, plus a label with the current rank. Bind reads the current
 * turn, and SetupAxis fills both histories from per-turn statistics snapshots followed by the live
 * values, then sets the axis ranges from the largest known count. Only when the axes are set up do
 * the build methods run, because they scale points with the ordinate axis values. Unbind hides the
 * widget, resets the axes and clears both histories. Both services are held through weak
 * references and fetched again once collected.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class ScanViewSystemGlobalRankHistogram : GuiBehaviour
{
	public static readonly StaticString GlobalRankLocalization = "%StarSystemOverviewScanViewGlobalSystemRankLegend";

	public AgePrimitivePolyline KnownEmpiresHistogram;

	public AgePrimitivePolyline GlobalRankHistogram;

	public GuiGraphAxis OrdinateAxis;

	public GuiGraphAxis AbscisseAxis;

	public AgePrimitiveLabel GlobalRankLabel;

	private WeakReference<IGameStatisticsManagementService> gameStatsManager;

	private WeakReference<IGameService> gameService;

	/// <summary>
	/// Holds one value per turn that had a player-empire snapshot, followed by the live property
	/// value, so it is never empty after an update. Bind shows its last entry in the label. Unbind
	/// is what clears it.
	/// </summary>
	private List<float> knownSystemsHistory = new List<float>();

	/// <summary>
	/// Holds the first turn with a rank entry for the player, or turnCount when none was found, so
	/// the rank loop then runs zero times.
	/// </summary>
	private int systemDiscoveryTurn = -1;

	/// <summary>
	/// Ranks are stored one-based (raw rank + 1) from systemDiscoveryTurn onward, and the live rank
	/// is always appended last.
	/// </summary>
	private List<float> systemRankHistory = new List<float>();

	/// <summary>
	/// Fetches the service again when the reference was never set or its target was collected, then
	/// asserts the new reference is alive.
	/// </summary>
	private IGameStatisticsManagementService GameStatsManager
	{
		get
		{
			if (this.gameStatsManager == null || !this.gameStatsManager.IsAlive)
			{
				this.gameStatsManager = Services.GetServiceWeakRef<IGameStatisticsManagementService>();
				Gui.AssertNotNull(this.gameStatsManager);
				Gui.Assert(this.gameStatsManager.IsAlive);
			}
			return this.gameStatsManager.Target;
		}
	}

	/// <summary>
	/// Uses the same weak-reference refresh, and also asserts that the service's Game is a Game
	/// before it casts.
	/// </summary>
	private Game GameService
	{
		get
		{
			if (this.gameService == null || !this.gameService.IsAlive)
			{
				this.gameService = Services.GetServiceWeakRef<IGameService>();
				Gui.AssertNotNull(this.gameService);
				Gui.Assert(this.gameService.IsAlive);
				Gui.Assert(this.gameService.Target.Game is Game);
			}
			return this.gameService.Target.Game as Game;
		}
	}

	/// <summary>
	/// SetupAxis must run before the builds, because both builds read OrdinateAxis.MinValue and
	/// OrdinateAxis.Cyrotor, which it sets.
	/// </summary>
	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		int turn = this.GameService.Turn;
		base.AgeTransform.Visible = this.SetupAxis(turn, colonizedStarSystem);
		if (base.AgeTransform.Visible)
		{
			this.BuildKnownSystemCount(turn);
			this.BuildGlobalRankHistogram(turn, colonizedStarSystem);
			// The raw score rank is zero-based, so a system ranked 0 is shown as 1, next to the
			// latest known-system count.
			this.GlobalRankLabel.Text = Gui.Localize(ScanViewSystemGlobalRankHistogram.GlobalRankLocalization, new object[]
			{
				colonizedStarSystem.GetScoreRank(Gui.PlayerEmpire.Index) + 1,
				this.knownSystemsHistory[this.knownSystemsHistory.Count - 1]
			});
		}
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		this.OrdinateAxis.Reset();
		this.AbscisseAxis.Reset();
		this.knownSystemsHistory.Clear();
		this.systemRankHistory.Clear();
	}

	/// <summary>
	/// The ordinate runs from a fixed 1 up to the largest known count. For example, a history of
	/// [3, 5, 4] gives 1..5, and turn 3 gives an abscissa of 0..3. On turn 0 or below, or when
	/// either axis refuses its range, both axes are reset and the widget is hidden.
	/// </summary>
	private bool SetupAxis(int turnCount, ColonizedStarSystem starSystem)
	{
		this.UpdateKnownSystemsCountHistory(turnCount);
		this.UpdateSystemRankHistory(turnCount, starSystem);
		float ordinateMin = 1f;
		// Starting from float.MinValue lets the first history entry set the maximum.
		float ordinateMax = float.MinValue;
		for (int i = 0; i < this.knownSystemsHistory.Count; i++)
		{
			ordinateMax = Mathf.Max(ordinateMax, this.knownSystemsHistory[i]);
		}
		if (turnCount <= 0 || !this.AbscisseAxis.Setup(0f, turnCount) || !this.OrdinateAxis.Setup(ordinateMin, ordinateMax))
		{
			this.AbscisseAxis.Reset();
			this.OrdinateAxis.Reset();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each x is i / turn, so turn 4 places points at 0, 0.25, 0.5, 0.75 and 1. SetupAxis has
	/// already rejected turn &lt;= 0, so there is no division by zero. Points are first applied
	/// flat at y = 1 with 0, then again with their history heights with 0.5.
	/// </summary>
	private void BuildKnownSystemCount(int turn)
	{
		this.KnownEmpiresHistogram.Resize(turn + 1);
		for (int i = 0; i <= turn; i++)
		{
			this.KnownEmpiresHistogram.Points[i].x = i / (float)turn;
			this.KnownEmpiresHistogram.Points[i].y = 1f;
		}
		this.KnownEmpiresHistogram.ApplyPoints(turn + 1, 0f);
		// The loop stops at whichever runs out first, the turn range or the history, because turns
		// without a snapshot were skipped and add no entry.
		for (int j = 0; j <= turn && j < this.knownSystemsHistory.Count; j++)
		{
			// Heights are inverted so that larger values sit higher: y = 1 - (value - MinValue) /
			// OrdinateAxis.Cyrotor.
			this.KnownEmpiresHistogram.Points[j].y = 1f - (this.knownSystemsHistory[j] - this.OrdinateAxis.MinValue) / this.OrdinateAxis.Cyrotor;
		}
		this.KnownEmpiresHistogram.ApplyPoints(this.knownSystemsHistory.Count, 0.5f);
	}

	private void BuildGlobalRankHistogram(int turnCount, ColonizedStarSystem starSystem)
	{
		// Recomputing the history is harmless, because UpdateSystemRankHistory clears the list
		// before it refills it.
		this.UpdateSystemRankHistory(turnCount, starSystem);
		// The rank line is shown only when the rank was first recorded before the previous turn.
		// On turn 5, for example, that means turn 3 or earlier.
		this.GlobalRankHistogram.AgeTransform.Visible = (this.systemDiscoveryTurn < turnCount - 1);
		if (this.GlobalRankHistogram.AgeTransform.Visible)
		{
			float[] rankHistory = this.systemRankHistory.ToArray();
			this.GlobalRankHistogram.Resize(rankHistory.Length);
			for (int i = 0; i < rankHistory.Length; i++)
			{
				// Points start at the discovery turn. With discovery at 2, turn 5 and no skipped
				// turns, x is 0.4, 0.6, 0.8, and 1.0 for the live rank.
				this.GlobalRankHistogram.Points[i].x = (this.systemDiscoveryTurn + i) / (float)turnCount;
				this.GlobalRankHistogram.Points[i].y = 1f;
			}
			this.GlobalRankHistogram.ApplyPoints(rankHistory.Length, 0f);
			for (int j = 0; j < rankHistory.Length; j++)
			{
				this.GlobalRankHistogram.Points[j].y = 1f - (rankHistory[j] - this.OrdinateAxis.MinValue) / this.OrdinateAxis.Cyrotor;
			}
			this.GlobalRankHistogram.ApplyPoints(rankHistory.Length, 0.5f);
		}
	}

	/// <summary>
	/// Reads turns 0 to turnCount - 1 from snapshots. A turn with no player-empire snapshot is
	/// logged and adds nothing, so later entries shift down by one index. The live KnownSystemCount
	/// is then appended as the final entry.
	/// </summary>
	private void UpdateKnownSystemsCountHistory(int turnCount)
	{
		for (int i = 0; i < turnCount; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot empireSnapshot = null;
			if (!snapshot.TryGetSnapshot(Gui.PlayerEmpire.Name, out empireSnapshot))
			{
				Gui.LogWarning("No snapshot could be found for empire {0} on turn {1}", new object[]
				{
					Gui.PlayerEmpire.Name,
					i
				});
			}
			else
			{
				float item = 0f;
				empireSnapshot.TryRead(SimulationProperties.Empire.KnownSystemCount, out item);
				this.knownSystemsHistory.Add(item);
			}
		}
		float knownSystemCount = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.KnownSystemCount);
		this.knownSystemsHistory.Add(knownSystemCount);
	}

	/// <summary>
	/// A missing system or rank snapshot logs a warning and adds nothing for that turn. A missing
	/// player entry also logs, but still appends whatever value TryRead left in rank, plus 1.
	/// </summary>
	private void UpdateSystemRankHistory(int turnCount, ColonizedStarSystem starSystem)
	{
		this.systemRankHistory.Clear();
		this.systemDiscoveryTurn = this.FindDiscoveryTurn(turnCount, starSystem);
		if (this.systemDiscoveryTurn < 0)
		{
			this.systemDiscoveryTurn = turnCount;
		}
		for (int i = this.systemDiscoveryTurn; i < turnCount; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot systemSnapshot = null;
			if (!snapshot.TryGetSnapshot(starSystem.Name, out systemSnapshot))
			{
				Gui.LogWarning("No snapshot could be found for system {0} on turn {1}", new object[]
				{
					starSystem.Name,
					i
				});
			}
			else
			{
				Snapshot rankSnapshot = null;
				if (!systemSnapshot.TryGetSnapshot(ColonizedStarSystem.GlobalRankName, out rankSnapshot))
				{
					Gui.LogWarning(" No rank snapshot ({0}) could be found for system {1} on turn {2}", new object[]
					{
						ColonizedStarSystem.GlobalRankName,
						starSystem.Name,
						i
					});
				}
				else
				{
					float rank = 0f;
					if (!rankSnapshot.TryRead(Gui.PlayerEmpire.Index.ToString(), out rank))
					{
						Gui.LogWarning("No rank registered for System {0} on turn {1}", new object[]
						{
							starSystem.Name,
							i
						});
					}
					this.systemRankHistory.Add(rank + 1f);
				}
			}
		}
		// The score rank is refreshed first so that the appended live value reflects the current
		// state, not a cached rank.
		starSystem.RefreshScoreRank(Gui.PlayerEmpire.Index);
		this.systemRankHistory.Add(starSystem.GetScoreRank(Gui.PlayerEmpire.Index) + 1f);
	}

	/// <summary>
	/// Returns the first turn whose system snapshot has a GlobalRankName child holding an entry
	/// keyed by the player empire index as a string, or -1 when none does. It takes a snapshot for
	/// each turn from 0, so its cost grows with the turn count.
	/// </summary>
	private int FindDiscoveryTurn(int turn, ColonizedStarSystem starSystem)
	{
		for (int i = 0; i < turn; i++)
		{
			Snapshot snapshot = this.GameStatsManager.TakeSnapshot(i);
			Snapshot systemSnapshot = null;
			if (!snapshot.TryGetSnapshot(starSystem.Name, out systemSnapshot))
			{
				continue;
			}
			Snapshot rankSnapshot = null;
			if (!systemSnapshot.TryGetSnapshot(ColonizedStarSystem.GlobalRankName, out rankSnapshot))
			{
				continue;
			}
			float rank = -1f;
			if (rankSnapshot.TryRead(Gui.PlayerEmpire.Index.ToString(), out rank))
			{
				return i;
			}
		}
		return -1;
	}
}
