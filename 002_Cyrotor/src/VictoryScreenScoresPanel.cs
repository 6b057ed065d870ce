/*
 * Shows the scores page of the victory screen: a row of empire toggles with the player first, and
 * details for the selected empire. The details are its victory or defeat title and lore, animated
 * faction portrait, score, rank, trivia cards and highlighted history graph. OnLoad reserves the
 * toggle slots, and OnBind creates the trivia cards on first use, fills in victory type and
 * difficulty, then binds the graphs and the empires, selecting the player. Selecting a toggle
 * rebinds the details through the list of bound toggles, whose order matches the toggle children.
 */
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class VictoryScreenScoresPanel : VictoryScreenPanel
{
	public static readonly string GameDifficultyLocKey = "%SettingGameDifficulty{0}Title";

	public static readonly string RankLocKey = "%EmpireVictoryRank{0}Title";

	public static readonly string ExAequoLocKey = "%VictoryScreenExAequo";

	private static readonly int EmpireTogglesMax = 12;

	public AgePrimitiveLabel VictoryTypeLabel;

	public AgePrimitiveLabel DifficultyLabel;

	public GuiRadioGroup EmpireRadioGroup;

	public GameObject EmpireTogglePrefab;

	public AgePrimitiveLabel ScoresScreenTitle;

	public AnimatedPortraitDisplay FactionAnimatedPortrait;

	public AgePrimitiveLabel ScoreLabel;

	public AgePrimitiveLabel RankLabel;

	public AgePrimitiveLabel LoreResumeLabel;

	public AgeTransform TriviasGroup;

	public AgeTransform TriviasTable;

	public GameObject TriviaPrefab;

	public VictoryScreenGraphSection Graphs;

	/// <summary>
	/// Bound toggles in slot order, so a selected index maps straight to its empire.
	/// </summary>
	private List<VictoryScreenEmpireToggle> empireToggles = new List<VictoryScreenEmpireToggle>();

	private VictoryScreenTriviaItem[] trivias;

	public override void OnLoad()
	{
		base.OnLoad();
		this.EmpireRadioGroup.TogglesTable.ReserveChildren(VictoryScreenScoresPanel.EmpireTogglesMax, this.EmpireTogglePrefab.transform, "Item");
		this.EmpireRadioGroup.Load();
	}

	/// <summary>
	/// Unloads the group before destroying its children, the reverse order of OnLoad.
	/// </summary>
	public override void OnUnload()
	{
		this.EmpireRadioGroup.Unload();
		this.EmpireRadioGroup.TogglesTable.DestroyAllChildren();
		base.OnUnload();
	}

	/// <summary>
	/// Trivia cards must exist and graphs must be bound before BindEmpires, because its highlight
	/// fills both.
	/// </summary>
	protected override void OnBind(VictoryScreenGuiElement guiElement)
	{
		Game.AssertNotNull(base.EndGameSummary);
		this.CreateTrivias();
		this.BindGlobalInformation(base.EndGameSummary.GameDifficulty, base.EndGameSummary.AchievedVictory);
		this.Graphs.Bind(base.EndGameSummary, guiElement);
		this.BindEmpires();
	}

	protected override void OnUnbind()
	{
		this.UnbindTrivias();
		this.UnbindEmpires();
		this.Graphs.Unbind();
	}

	private void BindGlobalInformation(StaticString difficulty, VictoryConditionDefinition victory)
	{
		this.VictoryTypeLabel.Text = Gui.GetLocalizedTitle(victory.Name);
		this.VictoryTypeLabel.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription(victory.Name);
		string localizationKey = string.Format(VictoryScreenScoresPanel.GameDifficultyLocKey, difficulty);
		this.DifficultyLabel.Text = Gui.Localize(localizationKey);
	}

	private void BindEmpires()
	{
		AgeTransform togglesTable = this.EmpireRadioGroup.TogglesTable;
		togglesTable.ReserveChildren(VictoryScreenScoresPanel.EmpireTogglesMax, this.EmpireTogglePrefab.transform, "Item");
		// Slot 0 holds the player's empire; the other empires follow in order.
		this.BindEmpire(togglesTable.Children[0], base.EndGameSummary.PlayerEmpire);
		int toggleIndex = 1;
		OfflineEmpire[] otherEmpires = base.EndGameSummary.OtherEmpires.ToArray();
		for (int i = 0; i < otherEmpires.Length; i++)
		{
			OfflineEmpire empire = otherEmpires[i];
			this.BindEmpire(togglesTable.Children[toggleIndex], empire);
			toggleIndex++;
		}
		// Leftover slots are hidden and disabled so they cannot be chosen.
		while (toggleIndex < togglesTable.Children.Count)
		{
			AgeTransform child = togglesTable.Children[toggleIndex];
			child.Visible = false;
			child.Enable = false;
			toggleIndex++;
		}
		this.EmpireRadioGroup.CurrentSelection = 0;
		this.HighlightEmpire(base.EndGameSummary.PlayerEmpire);
	}

	private void BindEmpire(AgeTransform toggle, OfflineEmpire empire)
	{
		VictoryScreenEmpireToggle component = toggle.GetComponent<VictoryScreenEmpireToggle>();
		Gui.AssertNotNull(component);
		// The winner mark shows only once the game is over and the empire has won the achieved
		// victory.
		component.Bind(empire, !base.EndGameSummary.GameInProgress && empire.HasWon(base.EndGameSummary.AchievedVictory.Name));
		this.empireToggles.Add(component);
	}

	private void UnbindEmpires()
	{
		this.empireToggles.Clear();
	}

	private void HighlightEmpire(OfflineEmpire empire)
	{
		// Earlier trivias and labels are cleared first; if the empire has no status for the
		// achieved victory, the method returns with them left cleared.
		this.UnhighlightEmpire();
		VictoryConditionDefinition achievedVictory = base.EndGameSummary.AchievedVictory;
		OfflineEmpire.VictoryStatus victoryStatus = null;
		if (!empire.VictoryStatusTable.TryGetValue(achievedVictory.Name, out victoryStatus))
		{
			return;
		}
		bool isAllied = base.EndGameSummary.IsAlliedToPlayer(empire.Index);
		// An eliminated empire counts as finished even while the game goes on, so it shows a
		// victory or defeat result instead of Playing.
		bool gameInProgress = base.EndGameSummary.GameInProgress && !empire.IsEliminated;
		bool hasWon = !gameInProgress && empire.HasWon(base.EndGameSummary.AchievedVictory.Name);
		// The alliance flag is passed as the player flag, so allied empires use the Player text
		// variants.
		this.ShowVictoryStatus(empire.Faction, gameInProgress, hasWon, isAllied);
		this.BindAnimatedPortrait(empire.Faction);
		this.ScoreLabel.Text = victoryStatus.Score.ToString(0, false, false);
		this.RankLabel.Text = Gui.Localize(string.Format(VictoryScreenScoresPanel.RankLocKey, victoryStatus.Rank.ToString()));
		if (empire.Trivias != null)
		{
			this.TriviasGroup.Visible = true;
			for (int i = 0; i < empire.Trivias.Count; i++)
			{
				this.BindTrivia(empire.Trivias[i]);
			}
		}
		else
		{
			this.TriviasGroup.Visible = false;
		}
		this.Graphs.HighlightEmpire(empire.Index);
	}

	private void BindAnimatedPortrait(GuiFaction faction)
	{
		GameObject gameObject = (faction != null) ? faction.LoadModel(false) : null;
		if (null != gameObject)
		{
			this.FactionAnimatedPortrait.Bind(gameObject, null, true, true, null, null, null);
			this.FactionAnimatedPortrait.AgeTransform.Visible = true;
		}
		else
		{
			this.FactionAnimatedPortrait.AgeTransform.Visible = false;
		}
	}

	private void UnhighlightEmpire()
	{
		this.UnbindTrivias();
		this.ScoreLabel.Text = string.Empty;
		this.RankLabel.Text = string.Empty;
	}

	private void ShowVictoryStatus(GuiFaction faction, bool isPlaying, bool isVictorious, bool isPlayer)
	{
		// The faction key is the affinity mapping name with "AffinityMapping" replaced by
		// "Faction", or the unknown-faction name when there is no faction. Lore keys then read
		// %VictoryScreen{faction}{Playing, Victory or Defeat}{Player or nothing}Description.
		string factionKey = (faction != null) ? faction.Faction.AffinityMapping.ToString().Replace("AffinityMapping", "Faction") : GuiEndGameSummary.FactionUnknown.ToString();
		string statusKey = isPlaying ? "Playing" : (isVictorious ? "Victory" : "Defeat");
		string playerSuffix = isPlayer ? "Player" : string.Empty;
		// No lore text is shown while the empire is still playing.
		this.LoreResumeLabel.Text = (isPlaying ? string.Empty : Gui.Localize(string.Format("%VictoryScreen{0}{1}{2}Description", factionKey, statusKey, playerSuffix)));
		this.ScoresScreenTitle.Text = Gui.Localize(string.Format("%VictoryScreen{0}{1}Title", statusKey, playerSuffix));
	}

	/// <summary>
	/// Runs once: it makes four cards, one for each trivia type value from 0 to 3, so BindTrivia
	/// can index them by type.
	/// </summary>
	private void CreateTrivias()
	{
		if (this.trivias != null)
		{
			return;
		}
		this.trivias = new VictoryScreenTriviaItem[4];
		for (int i = 0; i < this.trivias.Length; i++)
		{
			OfflineEmpire.TriviaType triviaType = (OfflineEmpire.TriviaType)i;
			AgeTransform child = this.TriviasTable.InstantiateChild(this.TriviaPrefab, "Trivia_" + triviaType.ToString());
			VictoryScreenTriviaItem component = child.GetComponent<VictoryScreenTriviaItem>();
			this.trivias[i] = component;
		}
	}

	private void BindTrivia(OfflineEmpire.Trivia trivia)
	{
		if (this.trivias != null)
		{
			// The trivia type value is used directly as the card index.
			this.trivias[(int)trivia.Type].Bind(trivia);
		}
	}

	private void UnbindTrivias()
	{
		if (this.trivias == null)
		{
			return;
		}
		for (int i = 0; i < this.trivias.Length; i++)
		{
			VictoryScreenTriviaItem victoryScreenTriviaItem = this.trivias[i];
			if (null != victoryScreenTriviaItem)
			{
				victoryScreenTriviaItem.Unbind();
			}
		}
	}

	private void OnEmpireSelectedCb(int index)
	{
		// Indexes outside the bound toggles are ignored.
		if (0 <= index && index < this.empireToggles.Count)
		{
			this.HighlightEmpire(this.empireToggles[index].Empire);
		}
	}
}
