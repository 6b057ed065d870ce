/*
 * Shows a screen label over one galaxy node on the diplomacy scan view: the owning empire's leader
 * name and relation icon for major home systems, and a line with both sides' icons while a battle
 * runs there. BindGameNode attaches node events, gathers the colonized star systems at the node's
 * position and resets the per-layer meta modifiers. RefreshVisibility shows or hides the label
 * based on what the looking empire has explored and can see, and Refresh fills in the lines and
 * lays them out. Event handlers rerun visibility or rebuild the colony list and set Dirty while
 * shown, and Parent must be set before any layer, placement or battle code runs.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

using UnityEngine;

using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class ScanViewDiplomacyLabel : GuiPanel
{
	#region Scene Links
	public AgeTransform StarPole;
	public AgeTransform MainLinesContainer;
	public AgeTransform EmpireNameLine;
	public AgeTransform RelationGroup;
	public AgePrimitiveImage RelationIcon;
	public AgePrimitiveLabel EmpireNameLabel;
	public AgeTransform BattleLine;
	public AgePrimitiveImage BattleOpponentLeftIcon;
	public AgePrimitiveImage BattleOpponentRightIcon;

	// per layer meta-modifiers
	private LabelMetaModifier[] metaModifiers;
	#endregion

	#region Variables
	private GameNode privateGameNode;

	private ColonizedStarSystem privateMainColonizedStarSystem;
	#endregion

	#region State
	/// <summary>
	/// Filled by CollectFightingEmpires with one entry per non-destroyed docked fleet in an
	/// encounter, so an empire can appear more than once; the code here reads only its count.
	/// </summary>
	private List<Empire> fightingEmpires = new List<Empire>();

	/// <summary>
	/// Colonized systems at this node's position, each with a state change handler attached;
	/// ClearColonizedStarSystems detaches those handlers before emptying the list.
	/// </summary>
	private List<ColonizedStarSystem> colonizedStarSystems = new List<ColonizedStarSystem>();
	#endregion

	#region Useful Properties
	/// <summary>
	/// The setter detaches the exploration, visibility and encounter handlers from the previous
	/// node before attaching them to the new one; null leaves nothing attached.
	/// </summary>
	public GameNode GameNode
	{
		get
		{
			return this.privateGameNode;
		}
		set
		{
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged -= this.Visibility_OnLayerChanged;
				this.privateGameNode.EncounterFinalized -= this.GameNode_EncounterFinalized;
			}

			privateGameNode = value;

			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
				this.privateGameNode.EncounterFinalized += this.GameNode_EncounterFinalized;
			}
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			if (this.GameNode != null && this.GameNode is StarSystemNode)
			{
				return this.GameNode as StarSystemNode;
			}

			return null;
		}
	}

	/// <summary>
	/// The setter keeps the mothership handler only on the current system, and only when it is an
	/// ExploitedStarSystem; a non-null value is asserted to be in Colony state.
	/// </summary>
	public ColonizedStarSystem MainColonizedStarSystem
	{
		get
		{
			return this.privateMainColonizedStarSystem;
		}

		private set
		{
			if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
			{
				(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= this.ExploitedStarSystemNode_MothershipAttached;
			}

			this.privateMainColonizedStarSystem = value;
			if (this.privateMainColonizedStarSystem != null)
			{
				Gui.Assert(this.privateMainColonizedStarSystem.State == StarSystemState.Colony);
				if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
				{
					(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += this.ExploitedStarSystemNode_MothershipAttached;
				}
			}
		}
	}

	public bool CulledIn { get; set; }

	public new DiplomacyScanViewWindow Parent { get; set; }

	/// <summary>
	/// Relies on fightingEmpires being current, which is why RefreshVisibility and Refresh collect
	/// the fighting empires before reading this.
	/// </summary>
	public bool HasSomethingToShow
	{
		get
		{
			// Always show labels for major home systems
			if (this.StarSystemNode != null && this.StarSystemNode.IsMajorHomeSystem)
			{
				return true;
			}

			// Show labels for fighting systems
			if (this.fightingEmpires.Count > 0)
			{
				return true;
			}

			return false;
		}
	}

	private EntityVisibility.Layer VisibilityLayer { get; set; }

	private EntityExploration.State ExplorationState { get; set; }
	#endregion

	#region Methods — public
	/// <summary>
	/// The node must be non-null. Rebinding rebuilds the colony list from scratch and returns every
	/// meta modifier to its first layer.
	/// </summary>
	public void BindGameNode(GameNode gameNode)
	{
		this.GameNode = gameNode;

		Gui.AssertNotNull(this.GameNode);

		this.RebuildColonizedStarSystemsList();

		for (int i = 0; i < this.metaModifiers.Length; ++i)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}

	/// <summary>
	/// Clears the collected state before dropping the node, then hides the label and clears Dirty.
	/// </summary>
	public void UnbindGameNode()
	{
		this.fightingEmpires.Clear();
		this.ClearColonizedStarSystems();
		this.GameNode = null;

		this.Hide();
		this.Dirty = false;
	}

	/// <summary>
	/// The tooltip shows the system's name and uses the system wrapper itself as both target and
	/// context.
	/// </summary>
	public void BindStarSystemTooltip(AgeTooltip tooltip, GuiStarSystem guiStarSystem)
	{
		tooltip.Content = guiStarSystem.Name;
		tooltip.Target = guiStarSystem;
		tooltip.Context = guiStarSystem;
	}

	/// <summary>
	/// Is this meta modifier active at the current layer ?
	/// </summary>
	public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
	{
		// TargetAlphas and LayerDescriptorNames are parallel lists, and a layer counts as active
		// when its alpha is above zero. For example, names A, B, C with alphas 1, 0, 0.5 give
		// active layers A and C, so a current layer B returns false.
		if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
		{
			Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
			return false;
		}

		List<StaticString> activeLayers = new List<StaticString>();
		for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
		{
			if (metaModifier.TargetAlphas[i] > 0f)
			{
				activeLayers.Add(metaModifier.LayerDescriptorNames[i]);
			}
		}

		return activeLayers.Contains(this.Parent.CurrentLayerDescriptor);
	}

	/// <summary>
	/// Starts each meta modifier's animation toward the given layer.
	/// </summary>
	public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
	{
		for (int i = 0; i < this.metaModifiers.Length; ++i)
		{
			this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
		}
	}

	public void RefreshPositionAndSize(Camera camera)
	{
		Vector3 worldPosition = this.GameNode.GalaxyPosition;

		// Depth is measured along the camera's forward axis, not as straight-line distance. Height
		// is a factor divided by that depth: a height factor of 2000 with a node 50 units ahead
		// gives a height of 40. The pole offset never goes below RealMaximumPoleHeight.
		float distance = Vector3.Dot(camera.transform.forward, worldPosition - camera.transform.position);

		this.AgeTransform.Height = this.Parent.RealLabelHeightFactor / distance;
		this.StarPole.PixelOffsetBottom = Mathf.Max(this.Parent.RealStarPoleBottomOffsetFactor / distance, this.Parent.RealMaximumPoleHeight);

		Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition);
		// Unity screen y grows upward while the GUI rect grows downward, so y is flipped and
		// shifted by the label height to put the label's bottom edge at the node; x is shifted by
		// half the width to center the label.
		this.AgeTransform.Position = new Rect(screenPosition.x - this.AgeTransform.Width * 0.5f, UnityEngine.Screen.height - screenPosition.y - this.AgeTransform.Position.height, this.AgeTransform.Position.width, this.AgeTransform.Position.height);
	}

	/// <summary>
	/// Does nothing without a node or an empire. Otherwise the label hides unless it has something
	/// to show, the empire has explored the node to at least Uncharted, and its visibility layer is
	/// Known, Visible or Exposed.
	/// </summary>
	public void RefreshVisibility(Empire lookingEmpire)
	{
		if (this.GameNode != null && lookingEmpire != null)
		{
			this.CollectFightingEmpires();

			// Don't show  if nothing to show
			if (!this.HasSomethingToShow)
			{
				this.Hide();
				return;
			}

			this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
			this.ExplorationState = this.GameNode.Exploration[lookingEmpire];
			if (this.ExplorationState >= EntityExploration.State.Uncharted)
			{
				if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer == EntityVisibility.Layer.Visible || this.VisibilityLayer == EntityVisibility.Layer.Exposed)
				{
					if (!this.Visible)
					{
						this.Show();
						// OnBeginHide returned the meta modifiers to the first layer, so showing
						// again brings them back to the parent's current layer.
						this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
					}
				}
				else
				{
					if (this.Visible)
					{
						this.Hide();
					}
				}
			}
			else
			{
				if (this.Visible)
				{
					this.Hide();
				}
			}
		}
	}

	/// <summary>
	/// Every show marks the label dirty, so its content is rebuilt after it appears.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		for (int i = 0; i < this.metaModifiers.Length; ++i)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}
	#endregion

	#region Methods — protected
	protected override void Awake()
	{
		base.Awake();
		// Collected once; GetComponentsInChildren includes components on this object as well as on
		// its children, and every later loop over the modifiers uses this array.
		this.metaModifiers = this.GetComponentsInChildren<LabelMetaModifier>();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Hidden labels skip all content work.
		if (!this.Shown)
		{
			return;
		}

		this.CollectFightingEmpires();
		this.RefreshEmpireNameLine();
		this.RefreshBattles();

		// IsTable is turned on only for the ArrangeChildren call, which runs after the line
		// visibilities above have been set.
		this.MainLinesContainer.IsTable = true;
		this.MainLinesContainer.StrictVisibility = true;
		this.MainLinesContainer.ArrangeChildren();
		this.MainLinesContainer.IsTable = false;
	}
	#endregion

	#region Methods — private
	private void ClearColonizedStarSystems()
	{
		this.MainColonizedStarSystem = null;

		for (int index = 0; index < this.colonizedStarSystems.Count; index++)
		{
			this.colonizedStarSystems[index].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
		}

		this.colonizedStarSystems.Clear();
	}

	/// <summary>
	/// Old handlers are detached first. If several systems at the position are in Colony state, the
	/// last one in the list becomes the main system, and a null result from the repository leaves
	/// the list empty.
	/// </summary>
	private void RebuildColonizedStarSystemsList()
	{
		this.ClearColonizedStarSystems();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.GameNode.NodePosition);
		if (colonizedStarSystems != null)
		{
			this.colonizedStarSystems.AddRange(colonizedStarSystems);
		}

		for (int index = 0; index < this.colonizedStarSystems.Count; index++)
		{
			this.colonizedStarSystems[index].OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
			if (this.colonizedStarSystems[index].State == StarSystemState.Colony)
			{
				this.MainColonizedStarSystem = this.colonizedStarSystems[index];
			}
		}
	}

	/// <summary>
	/// Destroyed fleets are skipped; each remaining fleet that is in an encounter adds its
	/// displayed empire.
	/// </summary>
	private void CollectFightingEmpires()
	{
		this.fightingEmpires.Clear();
		for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
		{
			var fleet = this.GameNode.DockedEntities[i];
			if (fleet.Destroyed)
			{
				continue;
			}

			if (fleet.IsInEncounter)
			{
				this.fightingEmpires.Add(fleet.DisplayedEmpire);
			}
		}
	}

	private void RefreshEmpireNameLine()
	{
		// The name line needs the node explored to at least Uncharted, a main colony with an
		// owner, and a major home system.
		if (this.ExplorationState >= EntityExploration.State.Uncharted && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire != null && StarSystemNode.IsMajorHomeSystem)
		{
			this.EmpireNameLine.Visible = true;

			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire);

			if (this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire)
			{
				this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
			}
			else
			{
				this.EmpireNameLabel.Text = "#F0F0F0#" + guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
			}

			// The relation icon is looked up by the relation state's name and shown only for
			// empires other than the player's.
			if (guiEmpire.Empire.Index != Gui.PlayerEmpire.Index)
			{
				DiplomaticRelationState relationState = Gui.PlayerGuiEmpire.GetRelationStateWith(guiEmpire);
				this.RelationGroup.Visible = true;
				this.RelationIcon.Image = Gui.GetTexture(relationState.Name, Gui.ImageSize.Small);
			}
			else
			{
				this.RelationGroup.Visible = false;
			}
		}
		else
		{
			this.EmpireNameLine.Visible = false;
		}
	}

	/// <summary>
	/// Shows the first encounter in the parent's repository at this node whose group leaders have
	/// joined and whose state is InProgress or None; group 0 goes on the left icon and group 1 on
	/// the right. Without such an encounter, fighting fleets or enough exploration, the line is
	/// hidden.
	/// </summary>
	private void RefreshBattles()
	{
		if (this.ExplorationState >= EntityExploration.State.Uncharted && fightingEmpires.Count > 0)
		{
			foreach (var encounter in this.Parent.EncounterRepositoryService.Target.Encounters)
			{
				if (encounter != null && encounter.HaveGroupLeadersJoined() && encounter.Orbit.GUID == this.GameNode.GUID)
				{
					if (encounter.State == EncounterState.InProgress || encounter.State == EncounterState.None)
					{
						this.BattleLine.Visible = true;

						// The player's own leaders show their real empire, and any other leader
						// shows its displayed empire.
						var attackingEmpireLeader = (encounter.Groups[0].Leader.Empire == Gui.PlayerEmpire ? encounter.Groups[0].Leader.Empire : encounter.Groups[0].Leader.DisplayedEmpire);
						var attackingEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(attackingEmpireLeader);
						Gui.AssertNotNull(attackingEmpire);

						var defendingEmpireLeader = (encounter.Groups[1].Leader.Empire == Gui.PlayerEmpire ? encounter.Groups[1].Leader.Empire : encounter.Groups[1].Leader.DisplayedEmpire);
						var defendingEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(defendingEmpireLeader);
						Gui.AssertNotNull(defendingEmpire);

						this.BattleOpponentLeftIcon.Image = attackingEmpire.GetImage(Gui.ImageSize.Small);
						this.BattleOpponentRightIcon.Image = defendingEmpire.GetImage(Gui.ImageSize.Small);

						return;
					}
				}
			}
		}

		this.BattleLine.Visible = false;
	}
	#endregion

	#region Events
	/// <summary>
	/// A state change can change which system is the main one, so the list and its handlers are
	/// rebuilt.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (this.Shown)
		{
			this.Dirty = true;
		}
	}

	private void ExploitedStarSystemNode_MothershipAttached(object sender, System.EventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (this.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Reacts only to the player empire's exploration changes: the label re-evaluates its
	/// visibility and, if shown, is repositioned and marked dirty.
	/// </summary>
	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		if (e.Empire != null && e.Empire == Gui.PlayerEmpire)
		{
			this.RefreshVisibility(e.Empire);

			if (this.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.Dirty = true;
			}
		}
	}

	/// <summary>
	/// The end of an encounter can change the battle line, so a shown label is repositioned and
	/// marked dirty.
	/// </summary>
	private void GameNode_EncounterFinalized(object sender, System.EventArgs e)
	{
		// If is shown, refresh 
		if (this.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}


	/// <summary>
	/// Handles change in visibility of entities around the player empire.
	/// </summary>
	/// <param name="sender">Object sender.</param>
	/// <param name="e">Event args.</param>
	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		// Uses the same player-only filter and follow-up steps as the exploration handler.
		if (e.MajorEmpire != null && e.MajorEmpire == Gui.PlayerEmpire)
		{
			this.RefreshVisibility(e.MajorEmpire);

			if (this.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.Dirty = true;
			}
		}
	}
	#endregion

	/// <summary>
	/// After a scale change, a shown label is repositioned with the GUI camera and marked dirty.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		if (this.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}

}
