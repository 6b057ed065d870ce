/*
 * Builds and drives the scan-view labels for a bound galaxy encounter: card controllers for ships,
 * squadrons, flotillas and fighter duels, plus floating damage numbers. BindGalaxyEncounter
 * creates label prefabs under each card holder and subscribes to ship and section
 * simulation-property events. UnbindGalaxyEncounter detaches those handlers, removes pending
 * damage texts and clears every collection. The show and hide callbacks push the scan-view flag to
 * the controllers, toggle the battle dispatch screen and renderer, and acquire or drop the text
 * renderer. The event handlers create damage labels only while the window is shown, and
 * SpecificUpdate syncs pause and overview state each frame and prunes finished texts.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;





/// <summary>
/// Battle variant of the scan-view window. The prefab and damage-label fields below are set on the
/// component, and the controller collections hold entries only between BindGalaxyEncounter and
/// UnbindGalaxyEncounter.
/// </summary>
public class BattleScanViewWindow : GuiScanViewWindow
{
	public BattleScanViewWindow()
	{
	}

	/// <summary>
	/// The encounter whose card holders were turned into labels. It is null before binding and
	/// after unbinding, and SpecificUpdate checks for that to skip its work.
	/// </summary>
	public GalaxyEncounter GalaxyEncounter
	{
		get;
		set;
	}

	/// <summary>
	/// Looked up from the graphics services on first access and then cached. A null result is
	/// looked up again on the next access, which is why callers test for null.
	/// </summary>
	public ScanViewBattleRenderer ScanViewRenderer
	{
		get
		{
			if (this.privateScanViewRenderer == null)
			{
				this.privateScanViewRenderer = Cyrotor.Unity.Graphics.Services.GetService<ScanViewBattleRenderer>(1);
			}
			return this.privateScanViewRenderer;
		}
	}

	public Transform BattleShipLabelPrefab;

	public Transform BattleFlotillaLabelPrefab;

	public Transform BattleSquadronLabelPrefab;

	public Transform BattleFighterDuelLabelPrefab;

	/// <summary>
	/// Seconds each damage number lives, passed to the text renderer when the text is added.
	/// </summary>
	public float DamageLabelLifeTime = 2f;

	/// <summary>
	/// Scales the random shift along the ship's forward axis. With 0.4, a label moves by up to 0.4
	/// times the ship bounds' z extent, forward or back.
	/// </summary>
	[Range(0f, 1f)]
	public float DamageLabelDispersion = 0.4f;
    

	/// <summary>
	/// Exit toggles the scan view through the view service and consumes the input. Any other action
	/// returns false, so it is left for other handlers.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Exit)
		{
			IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			Gui.AssertNotNull(viewService);
			viewService.OnScanViewToggle();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Forwards the notification to the flotilla, ship and squadron controllers; fighter-duel
	/// controllers are not notified.
	/// </summary>
	public void OnShowBattleScreen()
	{
		for (int i = 0; i < this.battleFlotillaCardControllers.Count; i++)
		{
			this.battleFlotillaCardControllers[i].OnShowBattleScreen();
		}
		for (int j = 0; j < this.battleShipCardControllers.Count; j++)
		{
			this.battleShipCardControllers[j].OnShowBattleScreen();
		}
		for (int k = 0; k < this.battleSquadronCardControllers.Count; k++)
		{
			this.battleSquadronCardControllers[k].OnShowBattleScreen();
		}
	}

	public void OnHideBattleScreen()
	{
		for (int i = 0; i < this.battleFlotillaCardControllers.Count; i++)
		{
			this.battleFlotillaCardControllers[i].OnHideBattleScreen();
		}
		for (int j = 0; j < this.battleShipCardControllers.Count; j++)
		{
			this.battleShipCardControllers[j].OnHideBattleScreen();
		}
		for (int k = 0; k < this.battleSquadronCardControllers.Count; k++)
		{
			this.battleSquadronCardControllers[k].OnHideBattleScreen();
		}
	}

	/// <summary>
	/// The encounter must be non-null, because BuildBattleEntityLabels reads its card holders right
	/// away.
	/// </summary>
	public void BindGalaxyEncounter(GalaxyEncounter galaxyEncounter)
	{
		this.GalaxyEncounter = galaxyEncounter;
		this.BuildBattleEntityLabels();
	}

	/// <summary>
	/// Handlers are detached before the lists that reach them are cleared; clearing first would
	/// leave them subscribed with no way to find them. Damage texts are removed from the renderer
	/// only while one is held, which is between OnBeginShow and OnBeginHide; otherwise only the
	/// local list is emptied.
	/// </summary>
	public void UnbindGalaxyEncounter()
	{
		foreach (KeyValuePair<GameEntityGUID, GalaxyEncounterShipSection> shipSection in this.galaxyEncounterShipSectionsByGUIDs)
		{
			if (shipSection.Value != null)
			{
				shipSection.Value.SimulationPropertyChanged -= new EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs>(this.GalaxyEncounterShipSection_SimulationPropertyChanged);
			}
		}
		foreach (BattleShipCardController battleShipCardController in this.battleShipCardControllers)
		{
			battleShipCardController.GuiBattleCardHolder.SimulationPropertyChanged -= new EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs>(this.GalaxyEncounterShip_SimulationPropertyChanged);
		}
		if (this.textRenderer != null)
		{
			for (int i = 0; i < this.damageTextsToRender.Count; i++)
			{
				this.textRenderer.RemoveText(this.damageTextsToRender[i].Text);
			}
		}
		this.damageTextsToRender.Clear();
		this.galaxyEncounterShipSectionsByGUIDs.Clear();
		this.battleShipCardControllers.Clear();
		this.battleFlotillaCardControllers.Clear();
		this.battleSquadronCardControllers.Clear();
		this.fighterDuelCardControllersByGUIDs.Clear();
		// Destroys the screens held by the dispatch screen that Load resolved, so Load must have
		// run first.
		this.battleUIDispatchScreen.DestroyAllScreens();
		this.GalaxyEncounter = null;
	}

	/// <summary>
	/// Lazily yields every ship controller and then every squadron controller whose card holder is
	/// the given one. A null holder triggers the assertion and yields nothing, and because this is
	/// an iterator, that check runs only when the result is enumerated.
	/// </summary>
	public IEnumerable<IDockHolderEntityCardProvider> GetDockHolderEntityCardProviders(IGuiBattleCardHolder cardHolder)
	{
		if (cardHolder == null)
		{
			Gui.AssertNotNull(cardHolder);
		}
		else
		{
			int i;
			IDockHolderEntityCardProvider provider;
			for (i = 0; i < this.battleShipCardControllers.Count; i += 1)
			{
				provider = this.battleShipCardControllers[i];
				if (provider != null && provider.GuiBattleCardHolder == cardHolder)
				{
					yield return provider;
				}
			}
			for (i = 0; i < this.battleSquadronCardControllers.Count; i += 1)
			{
				provider = this.battleSquadronCardControllers[i];
				if (provider != null && provider.GuiBattleCardHolder == cardHolder)
				{
					yield return provider;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// The first fighter reported for a match GUID creates the duel label at that call's
	/// duelPosition. Later fighters for the same GUID join the existing controller, and their
	/// position is not used.
	/// </summary>
	public void RegisterFighterDuel(IGuiBattleCardHolder fighter, Vector3 duelPosition, GameEntityGUID matchGUID)
	{
		if (!this.fighterDuelCardControllersByGUIDs.ContainsKey(matchGUID))
		{
			this.BuildBattleFighterDuelLabel(matchGUID, duelPosition);
		}
		BattleFighterDuelCardController battleFighterDuelCardController = this.fighterDuelCardControllersByGUIDs[matchGUID];
		battleFighterDuelCardController.RegisterFighter(fighter);
	}

	/// <summary>
	/// An unknown match GUID, or a null controller stored under it, is silently ignored.
	/// </summary>
	public void UnregisterFighterDuel(IGuiBattleCardHolder fighter, GameEntityGUID matchGUID)
	{
		BattleFighterDuelCardController battleFighterDuelCardController;
		if (this.fighterDuelCardControllersByGUIDs.TryGetValue(matchGUID, out battleFighterDuelCardController) && battleFighterDuelCardController != null)
		{
			battleFighterDuelCardController.UnregisterFighter(fighter);
		}
	}

	/// <summary>
	/// Scans every duel, so a fighter registered in several matches is removed from all of them.
	/// </summary>
	public void UnregisterFighterDuel(IGuiBattleCardHolder fighter)
	{
		foreach (BattleFighterDuelCardController battleFighterDuelCardController in this.fighterDuelCardControllersByGUIDs.Values)
		{
			if (battleFighterDuelCardController.IsFighterRegistered(fighter))
			{
				battleFighterDuelCardController.UnregisterFighter(fighter);
			}
		}
	}

	/// <summary>
	/// True as soon as any duel controller reports the fighter; false when no duels exist.
	/// </summary>
	public bool IsFighterInDuel(IGuiBattleCardHolder fighter)
	{
		foreach (BattleFighterDuelCardController battleFighterDuelCardController in this.fighterDuelCardControllersByGUIDs.Values)
		{
			if (battleFighterDuelCardController.IsFighterRegistered(fighter))
			{
				return true;
			}
		}
		return false;
	}

	protected override IEnumerator Load()
	{
        yield return base.Load();
        // The dispatch screen is taken from screen container 1 only after base loading has
        // completed; OnBeginShow, OnEndHide and UnbindGalaxyEncounter all dereference it.
        this.battleUIDispatchScreen = (AgeManager.Instance.GetScreenContainerAt(1) as AgeDispatchScreen);
	}

	protected override void Unload()
	{
		base.Unload();
		this.battleUIDispatchScreen = null;
	}

	/// <summary>
	/// Flags every controller as in scan view, shows the battle dispatch root and the renderer, and
	/// acquires the text renderer that ShowDamageLabel needs. Damage labels can only appear after
	/// this runs, since the handlers return early while the window is hidden.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		for (int i = 0; i < this.battleFlotillaCardControllers.Count; i++)
		{
			this.battleFlotillaCardControllers[i].IsInScanView = true;
		}
		for (int j = 0; j < this.battleShipCardControllers.Count; j++)
		{
			this.battleShipCardControllers[j].IsInScanView = true;
		}
		for (int k = 0; k < this.battleSquadronCardControllers.Count; k++)
		{
			this.battleSquadronCardControllers[k].IsInScanView = true;
		}
		foreach (BattleFighterDuelCardController battleFighterDuelCardController in this.fighterDuelCardControllersByGUIDs.Values)
		{
			battleFighterDuelCardController.IsInScanView = true;
		}
		this.battleUIDispatchScreen.Root.Visible = true;
		if (this.ScanViewRenderer != null)
		{
			this.ScanViewRenderer.Show(true);
		}
		this.textRenderer = Cyrotor.Unity.Graphics.Services.GetService<ITextRendererService>(1);
	}

	/// <summary>
	/// Mirrors OnBeginShow, but the dispatch root stays visible until OnEndHide, so the battle UI
	/// remains during the hide transition. The text renderer is dropped first, so no damage label
	/// can be created from here on.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.textRenderer = null;
		for (int i = 0; i < this.battleSquadronCardControllers.Count; i++)
		{
			this.battleSquadronCardControllers[i].IsInScanView = false;
		}
		for (int j = 0; j < this.battleShipCardControllers.Count; j++)
		{
			this.battleShipCardControllers[j].IsInScanView = false;
		}
		for (int k = 0; k < this.battleFlotillaCardControllers.Count; k++)
		{
			this.battleFlotillaCardControllers[k].IsInScanView = false;
		}
		foreach (BattleFighterDuelCardController battleFighterDuelCardController in this.fighterDuelCardControllersByGUIDs.Values)
		{
			battleFighterDuelCardController.IsInScanView = false;
		}
		if (this.ScanViewRenderer != null)
		{
			this.ScanViewRenderer.Show(false);
		}
	}

	protected override void OnEndHide()
	{
		// The root is hidden before the base class finishes the hide.
		this.battleUIDispatchScreen.Root.Visible = false;
		base.OnEndHide();
	}

	/// <summary>
	/// Returns early while the window is hidden or unbound. A pause change is detected against the
	/// cached flag, so Frozen is written to every text only when the state flips.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (!base.Shown || this.GalaxyEncounter == null)
		{
			return;
		}
		if (this.paused != this.GalaxyEncounter.IsPaused)
		{
			this.paused = this.GalaxyEncounter.IsPaused;
			for (int i = 0; i < this.damageTextsToRender.Count; i++)
			{
				this.damageTextsToRender[i].Text.Frozen = this.paused;
			}
		}
		// Manual index loop: j advances only when an entry is kept, because RemoveAt shifts the
		// next entry into slot j. Entries whose text the renderer no longer marks as Used are
		// dropped.
		int j = 0;
		while (j < this.damageTextsToRender.Count)
		{
			TextToRender damageText = this.damageTextsToRender[j].Text;
			if (damageText.Used)
			{
				// The text's visibility follows the ship controller that has the same card holder.
				// If no controller matches, the visibility is left unchanged.
				IGuiBattleCardHolder galaxyEncounterShip = this.damageTextsToRender[j].Ship.GalaxyEncounterShip;
				if (galaxyEncounterShip != null)
				{
					for (int k = 0; k < this.battleShipCardControllers.Count; k++)
					{
						if (this.battleShipCardControllers[k].GuiBattleCardHolder == galaxyEncounterShip)
						{
							damageText.Visible = this.battleShipCardControllers[k].IsVisible;
							break;
						}
					}
				}
				j++;
			}
			else
			{
				this.damageTextsToRender.RemoveAt(j);
			}
		}
		if (this.GalaxyEncounter != null)
		{
			int count = this.battleFlotillaCardControllers.Count;
			for (int l = 0; l < count; l++)
			{
				BattleFlotillaCardController battleFlotillaCardController = this.battleFlotillaCardControllers[l];
				// Flotillas get both the overview flag and the current overview animation on every
				// frame; squadrons and duels get only the flag.
				battleFlotillaCardController.IsInOverview = this.GalaxyEncounter.IsInOverview;
				battleFlotillaCardController.BattleFlotillaCard.Positionning.OverviewAnimation = this.GalaxyEncounter.CurrentOverviewAnimation;
			}
			foreach (BattleSquadronCardController battleSquadronCardController in this.battleSquadronCardControllers)
			{
				battleSquadronCardController.IsInOverview = this.GalaxyEncounter.IsInOverview;
			}
			foreach (BattleFighterDuelCardController battleFighterDuelCardController in this.fighterDuelCardControllersByGUIDs.Values)
			{
				battleFighterDuelCardController.IsInOverview = this.GalaxyEncounter.IsInOverview;
			}
		}
	}

	/// <summary>
	/// Order matters here. Ships are built first so that BuildBattleFlotillaLabel can attach the
	/// ship controllers sharing its flotilla GUID. Card holders of any other type are skipped.
	/// </summary>
	private void BuildBattleEntityLabels()
	{
		this.battleShipCardControllers.Clear();
		this.galaxyEncounterShipSectionsByGUIDs.Clear();
		for (int i = 0; i < this.GalaxyEncounter.GuiBattleCardHolders.Count; i++)
		{
			GalaxyEncounterShip galaxyEncounterShip = this.GalaxyEncounter.GuiBattleCardHolders[i] as GalaxyEncounterShip;
			if (galaxyEncounterShip != null)
			{
				this.BuildBattleShipLabel(galaxyEncounterShip);
				this.RegisterShipSections(galaxyEncounterShip);
			}
		}
		for (int j = 0; j < this.GalaxyEncounter.GuiBattleCardHolders.Count; j++)
		{
			GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = this.GalaxyEncounter.GuiBattleCardHolders[j] as GalaxyEncounterModule_Squadron;
			if (galaxyEncounterModule_Squadron != null)
			{
				this.BuildBattleSquadronLabel(galaxyEncounterModule_Squadron);
			}
		}
		for (int k = 0; k < this.GalaxyEncounter.GuiBattleCardHolders.Count; k++)
		{
			GalaxyEncounterFlotilla galaxyEncounterFlotilla = this.GalaxyEncounter.GuiBattleCardHolders[k] as GalaxyEncounterFlotilla;
			if (galaxyEncounterFlotilla != null)
			{
				this.BuildBattleFlotillaLabel(galaxyEncounterFlotilla);
			}
		}
	}

	/// <summary>
	/// The label is parented to the ship so it follows the ship, and its controller is found among
	/// the label's children. The ship holder's property events are subscribed so that manpower
	/// changes produce labels.
	/// </summary>
	private void BuildBattleShipLabel(GalaxyEncounterShip galaxyEncounterShip)
	{
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.BattleShipLabelPrefab);
		transform.transform.parent = galaxyEncounterShip.transform;
		BattleShipCardController componentInChildren = transform.GetComponentInChildren<BattleShipCardController>();
		Gui.AssertNotNull(componentInChildren);
		componentInChildren.Bind(galaxyEncounterShip, this.GalaxyEncounter, this.GalaxyEncounter.GuiBattleCardVisibilityObstacles);
		componentInChildren.GuiBattleCardHolder.SimulationPropertyChanged += new EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs>(this.GalaxyEncounterShip_SimulationPropertyChanged);
		this.battleShipCardControllers.Add(componentInChildren);
	}

	/// <summary>
	/// Parented under the flotilla, and bound with the encounter's visibility obstacles like the
	/// other labels.
	/// </summary>
	private void BuildBattleFlotillaLabel(GalaxyEncounterFlotilla galaxyEncounterFlotilla)
	{
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.BattleFlotillaLabelPrefab);
		transform.transform.parent = galaxyEncounterFlotilla.transform;
		BattleFlotillaCardController componentInChildren = transform.GetComponentInChildren<BattleFlotillaCardController>();
		Gui.AssertNotNull(componentInChildren);
		componentInChildren.Bind(galaxyEncounterFlotilla, this.GalaxyEncounter, this.GalaxyEncounter.GuiBattleCardVisibilityObstacles);
		// Only the trajectory's Bézier endpoints (t=0 and t=1) set the direction; the curve
		// between them is not used.
		Vector3 pathStart = galaxyEncounterFlotilla.EncounterFlotilla.Trajectory.BezierPath.GetPointAtTime(0f);
		Vector3 pathEnd = galaxyEncounterFlotilla.EncounterFlotilla.Trajectory.BezierPath.GetPointAtTime(1f);
		Vector3 pathDirection = pathEnd - pathStart;
		// Side is +1 for the player's flotilla and -1 otherwise, then flipped when the path heads
		// toward +x. Example: a player flotilla going from x=0 to x=10 gives pathDirection=(10,0,0) and a
		// dot with left of -10, so the side becomes -1.
		float sideMultiplier = (componentInChildren.BattleEntityCardHolder.Empire == Gui.PlayerEmpire) ? 1 : -1;
		if (Vector3.Dot(pathDirection, Vector3.left) < 0f)
		{
			sideMultiplier *= -1f;
		}
		// The overview plane height is read from the renderer, so the renderer service must be
		// available at this point.
		componentInChildren.BattleFlotillaCard.Positionning.OverviewPlaneY = this.ScanViewRenderer.OverviewPlaneHeight;
		componentInChildren.BattleFlotillaCard.Positionning.OverviewSideMultiplier = sideMultiplier;
		// Only ship controllers already built are scanned, which relies on the ordering in
		// BuildBattleEntityLabels.
		for (int i = 0; i < this.battleShipCardControllers.Count; i++)
		{
			if (this.battleShipCardControllers[i].GuiBattleCardHolder.FlotillaEncounterGUID == galaxyEncounterFlotilla.FlotillaEncounterGUID)
			{
				componentInChildren.RegisterChildBattleShipCardController(this.battleShipCardControllers[i]);
			}
		}
		this.battleFlotillaCardControllers.Add(componentInChildren);
	}

	private void BuildBattleSquadronLabel(GalaxyEncounterModule_Squadron galaxyEncounterSquadron)
	{
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.BattleSquadronLabelPrefab);
		transform.transform.parent = galaxyEncounterSquadron.transform;
		BattleSquadronCardController componentInChildren = transform.GetComponentInChildren<BattleSquadronCardController>();
		Gui.AssertNotNull(componentInChildren);
		componentInChildren.Bind(galaxyEncounterSquadron, this.GalaxyEncounter, this.GalaxyEncounter.GuiBattleCardVisibilityObstacles);
		this.battleSquadronCardControllers.Add(componentInChildren);
	}

	/// <summary>
	/// Duel labels are parented to the arena rather than to a ship. They copy the window's current
	/// shown state, since they can be created after OnBeginShow has already flagged the other
	/// controllers.
	/// </summary>
	private void BuildBattleFighterDuelLabel(GameEntityGUID matchGUID, Vector3 position)
	{
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.BattleFighterDuelLabelPrefab);
		transform.transform.parent = this.GalaxyEncounter.GalaxyEncounterArena.transform;
		BattleFighterDuelCardController component = transform.GetComponent<BattleFighterDuelCardController>();
		Gui.AssertNotNull(component);
		component.Bind(matchGUID, position, this.GalaxyEncounter, this.GalaxyEncounter.GuiBattleCardVisibilityObstacles);
		component.IsInScanView = base.Shown;
		// Dictionary.Add throws on a duplicate key; RegisterFighterDuel checks ContainsKey before
		// calling this.
		this.fighterDuelCardControllersByGUIDs.Add(matchGUID, component);
	}

	/// <summary>
	/// Each section is subscribed and indexed by its entity GUID, so UnbindGalaxyEncounter can
	/// later detach it. A GUID already present makes Add throw.
	/// </summary>
	private void RegisterShipSections(GalaxyEncounterShip galaxyEncounterShip)
	{
		for (int i = 0; i < galaxyEncounterShip.Sections.Count; i++)
		{
			GalaxyEncounterShipSection galaxyEncounterShipSection = galaxyEncounterShip.Sections[i];
			galaxyEncounterShipSection.SimulationPropertyChanged += new EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs>(this.GalaxyEncounterShipSection_SimulationPropertyChanged);
			this.galaxyEncounterShipSectionsByGUIDs.Add(galaxyEncounterShipSection.EncounterEntityGUID, galaxyEncounterShipSection);
		}
	}

	private void ShowDamageLabel(GalaxyEncounterShipSection section, float damage, bool critical, bool isPlayer, string additionalIcon = "")
	{
		// Values below 1 in magnitude are dropped: a delta of 0.6 shows nothing, while -3 shows a
		// label.
		if (Mathf.Abs(damage) < 1f)
		{
			return;
		}
		// x carries the critical flag and y the player flag, each as 0 or 1, for the renderer to
		// style the text.
		Vector4 damageTextParameters = Vector4.zero;
		damageTextParameters.x = (critical ? 1f : 0f);
		damageTextParameters.y = (isPlayer ? 1f : 0f);
		string damageLabelText = damage.ToString(0);
		// When an icon tag is appended, the text goes through AgeUtils.CleanLine into the shared
		// AgePrimitiveLabel.CleanLine buffer and is read back from there.
		if (!string.IsNullOrEmpty(additionalIcon))
		{
			damageLabelText += additionalIcon;
			AgeUtils.CleanLine(damageLabelText, ref AgePrimitiveLabel.CleanLine);
			damageLabelText = AgePrimitiveLabel.CleanLine.ToString();
		}
		// Needs textRenderer to be non-null. It is set only while the window is shown, and both
		// event handlers return early when it is not.
		TextToRender textToRender = this.textRenderer.AddAutoSuicideText(damageLabelText, section.transform.position, section.GalaxyEncounterShip.GuiBattleCardScaleFactor, this.DamageLabelLifeTime, damageTextParameters, 1);
		// The offset is drawn once per label and kept in the entry, so a label does not jitter
		// when its position is recomputed.
		float randomOffset = UnityEngine.Random.Range(-1f, 1f) * this.DamageLabelDispersion;

        BattleScanViewWindow.DamageTextToRender item = new BattleScanViewWindow.DamageTextToRender
        {
            Text = textToRender,
            Ship = section,
            RandomOffset = randomOffset
        };
		item.UpdateTextPosition();
		this.damageTextsToRender.Add(item);
        
	}

	/// <summary>
	/// Falls back to 0 when the service is missing or the active empire is not an Empire. In that
	/// case a ship of empire index 0 counts as the player's.
	/// </summary>
	private int GetPlayerEmpireIndex()
	{
		int result = 0;
		IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null)
		{
			Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			if (empire != null)
			{
				result = empire.Index;
			}
		}
		return result;
	}

	/// <summary>
	/// Only DamageReceived and DamageReceivedCritical produce labels, with DeltaValue as the
	/// amount; other properties are ignored.
	/// </summary>
	private void GalaxyEncounterShipSection_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		if (!base.Shown)
		{
			return;
		}
		GalaxyEncounterShipSection galaxyEncounterShipSection = args.Entity as GalaxyEncounterShipSection;
		if (galaxyEncounterShipSection != null)
		{
			GalaxyEncounterShip galaxyEncounterShip = galaxyEncounterShipSection.GalaxyEncounterShip;
			Empire empire = galaxyEncounterShip.Empire;
			int playerEmpireIndex = this.GetPlayerEmpireIndex();
            bool isPlayer = empire != null && empire.Index == playerEmpireIndex;
			if (args.PropertyName == SimulationProperties.EncounterShipSection.DamageReceived)
			{
				this.ShowDamageLabel(galaxyEncounterShipSection, args.DeltaValue, false, isPlayer, string.Empty);
			}
			else if (args.PropertyName == SimulationProperties.EncounterShipSection.DamageReceivedCritical)
			{
				this.ShowDamageLabel(galaxyEncounterShipSection, args.DeltaValue, true, isPlayer, string.Empty);
			}
		}
	}

	/// <summary>
	/// A change in manpower stock is shown on the ship's first section and tagged with the manpower
	/// icon. A ship with no sections shows nothing.
	/// </summary>
	private void GalaxyEncounterShip_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		if (!base.Shown)
		{
			return;
		}
		GalaxyEncounterShip galaxyEncounterShip = args.Entity as GalaxyEncounterShip;
		if (galaxyEncounterShip != null)
		{
			Empire empire = galaxyEncounterShip.Empire;
			int playerEmpireIndex = this.GetPlayerEmpireIndex();
			bool isPlayer = empire != null && empire.Index == playerEmpireIndex;
			if (args.PropertyName == SimulationProperties.Ship.ShipManpowerStock && galaxyEncounterShip.Sections.Count > 0)
			{
				GalaxyEncounterShipSection section = galaxyEncounterShip.Sections[0];
				if (section != null)
				{
					this.ShowDamageLabel(section, args.DeltaValue, false, isPlayer, "[manPower]");
				}
			}
		}
	}

	private ScanViewBattleRenderer privateScanViewRenderer;

	private List<BattleShipCardController> battleShipCardControllers = new List<BattleShipCardController>();

	private List<BattleFlotillaCardController> battleFlotillaCardControllers = new List<BattleFlotillaCardController>();

	private List<BattleSquadronCardController> battleSquadronCardControllers = new List<BattleSquadronCardController>();

	/// <summary>
	/// Sections subscribed in RegisterShipSections, kept so UnbindGalaxyEncounter can unsubscribe
	/// them.
	/// </summary>
	private Dictionary<GameEntityGUID, GalaxyEncounterShipSection> galaxyEncounterShipSectionsByGUIDs = new Dictionary<GameEntityGUID, GalaxyEncounterShipSection>();

	/// <summary>
	/// Last seen pause state of the encounter, compared each frame in SpecificUpdate.
	/// </summary>
	private bool paused;

	/// <summary>
	/// Live damage labels. An entry leaves this list when the renderer stops using its text, or on
	/// unbind.
	/// </summary>
	private List<BattleScanViewWindow.DamageTextToRender> damageTextsToRender = new List<BattleScanViewWindow.DamageTextToRender>();

	/// <summary>
	/// Resolved in Load and cleared in Unload.
	/// </summary>
	private AgeDispatchScreen battleUIDispatchScreen;

	private Dictionary<GameEntityGUID, BattleFighterDuelCardController> fighterDuelCardControllersByGUIDs = new Dictionary<GameEntityGUID, BattleFighterDuelCardController>();

	/// <summary>
	/// Held only between OnBeginShow and OnBeginHide.
	/// </summary>
	private ITextRendererService textRenderer;

	/// <summary>
	/// Pairs a rendered text with the section it belongs to and the fixed random offset drawn for
	/// it.
	/// </summary>
	private struct DamageTextToRender
	{
		/// <summary>
		/// Places the text above the ship that owns the section, not above the section itself. It
		/// rises by half the bounds' y extent, then moves along the ship's world forward by z
		/// extent times RandomOffset. For example, with extents (2,4,10) and RandomOffset 0.3, the
		/// text sits 2 units up and 3 units forward.
		/// </summary>
		public void UpdateTextPosition()
		{
			GalaxyEncounterShip galaxyEncounterShip = this.Ship.GalaxyEncounterShip;
			Bounds localBounds = galaxyEncounterShip.LocalBounds;
			Vector3 textOffset = new Vector3
			{
				y = localBounds.extents.y * 0.5f
			};
			Vector3 forward = galaxyEncounterShip.transform.TransformDirection(0f, 0f, 1f);
			forward.Normalize();
			textOffset += localBounds.extents.z * this.RandomOffset * forward;
			this.Text.Position = galaxyEncounterShip.transform.position + textOffset;
		}

		public TextToRender Text;

		public GalaxyEncounterShipSection Ship;

		public float RandomOffset;
	}
}
