/*
 * Shows the populations of a capped population owner as a row of reusable markers, one marker per
 * population unit, followed by empty slots up to the owner's maximum. Refresh puts every active
 * marker back in a pool, rebuilds a flat list in which each unit repeats its GuiPopulation and
 * null stands for a free slot, then binds one marker per list entry with a rank that counts down
 * within each run of equal entries. Markers report drag and hover back to this panel by method
 * name through SendMessage. Drag state lives in the static DragInfo, which every enumerator reads,
 * so dragged units disappear from their source while the drag lasts. Bind must come before the
 * first Refresh, because reading the owner's data dereferences populationOwner.
 */
#region Using Clauses

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class PopulationEnumerator : GuiPanel
{
	#region Fields

	public const float DefaultAlpha = 0.5f;
	public const float HoveredAlpha = 1.0f;

	/// <summary>
	/// When true, Refresh dims every marker to DefaultAlpha, so that only hovered runs show at full
	/// opacity.
	/// </summary>
	public bool IsDragDroppable = false;
	public Transform PopMarkerPrefab;
	public AgeTransform PopMarkersContainer;
	public Color PopulationEmptyColor;
	public Color PopulationNormalColor;
	public Color PopulationParasiteColor;
	public Color PopulationLockedColor;

	#endregion

	#region Protected Fields

	/// <summary>
	/// Receives the "StartDrag" message when a drag begins. Bind sets it and Unbind clears it, and
	/// a null client blocks drag starts.
	/// </summary>
	protected GameObject client;
	protected int populationCount;
	protected int populationMaxCount;
	protected int populationBaseMaxCount;
	/// <summary>
	/// Keyed by affinity; each value contributes Count entries to guiPopulations, minus any
	/// quantity being dragged out of it.
	/// </summary>
	protected Dictionary<StaticString, Population> populationMap;
	protected ICappedPopulationOwner<Population> populationOwner;
	/// <summary>
	/// Active markers in the same order as guiPopulations, so index i in one matches index i in the
	/// other.
	/// </summary>
	protected List<PopulationMarker> populationMarkers = new List<PopulationMarker>();
	/// <summary>
	/// Markers that have been unbound and hidden, waiting to be reused by RetrievePopulationMarker
	/// before any new one is instantiated.
	/// </summary>
	protected Stack<PopulationMarker> populationMarkersPool = new Stack<PopulationMarker>();
	protected List<GuiPopulation> guiPopulations = new List<GuiPopulation>();
	private IPopulationsManagementService populationsManagementService;

	public bool HideUncolonized = true;

	#endregion

	#region Public Properties

	/// <summary>
	/// Static, so every enumerator shares one drag at a time. Source and target panels both read it
	/// while rebuilding their lists.
	/// </summary>
	public static PopulationDragInfo DragInfo = new PopulationDragInfo();

	/// <summary>
	/// Gets whether this PopulationEnumerator has a Population Marker hovered.
	/// </summary>
	public bool HasPopulationHovered { get; private set; }

	#endregion

	#region Public Methods

	public virtual void Bind(ICappedPopulationOwner<Population> populationOwner, GameObject client)
	{
		this.populationOwner = populationOwner;

		this.client = client;

		if (populationsManagementService == null)
		{
			// The service is fetched once, on the first Bind, and kept for later drag checks.
			populationsManagementService = Services.GetService<IPopulationsManagementService>();
		}
	}

	public virtual void Unbind()
	{
		this.client = null;
		// Clearing Dirty drops any refresh still pending, because there is no client left to
		// serve.
		this.Dirty = false;
	}

	/// <summary>
	/// Resets drag'n'drop interaction.
	/// </summary>
	public void ResetDragDropInteraction()
	{
		// Each child's control gets its interaction reset, so a press or drag left over from
		// earlier is not carried on.
		foreach (AgeTransform child in this.PopMarkersContainer.Children)
		{
			if (child.AgeControl != null)
			{
				child.AgeControl.OnResetInteraction();
			}
		}
	}

	#endregion

	#region Protected and Private Methods

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow (instant);

		// Forces a full rebuild each time the panel starts showing, because owner data may have
		// changed while it was hidden.
		this.Dirty = true;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();

		this.AgeTransform.Enable = this.IsAvailable();
	}

	protected override void OnEndHide()
	{
		// Markers are pooled before the base hide completes, so a hidden panel keeps no marker
		// bound to a population.
		this.HideAllPopulationMarkers();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// Hide, rebuild, show must run in this order. Showing appends to populationMarkers, so
		// skipping the hide would leave stale markers in the list as well.
		this.HideAllPopulationMarkers();

		this.BuildListOfGuiPopulations();

		this.ShowPopulationMarkers();

		this.AgeTransform.Enable = this.IsAvailable();

		if (this.IsDragDroppable)
		{
			for (int i = 0; i < this.populationMarkers.Count; i++)
			{
				this.populationMarkers[i].AgeTransform.Alpha = DefaultAlpha;
			}
		}
	}



	protected void BuildListOfGuiPopulations()
	{
		this.guiPopulations.Clear();
		this.GetPopulationOwnerData();

		DepartmentOfTheInterior departmentOfTheInterior = null;
		if (this.populationOwner != null)
		{
			departmentOfTheInterior = this.populationOwner.Empire.GetAgency<DepartmentOfTheInterior>();
			Diagnostics.Assert(departmentOfTheInterior != null);
		}

		// Build list of GuiPopulations

		this.guiPopulations.Clear();
		foreach (Population population in this.populationMap.Values)
		{
			// During a drag, the dragged population shows fewer units. For example, a population
			// of 4 with 2 being dragged adds 2 entries.
			int populationQuantity = DragInfo.DragInProgress && (DragInfo.GuiPopulation.Population == population) ? population.Count - DragInfo.Quantity : population.Count;
			PopulationEmpire empirePopulation = null;

			if (departmentOfTheInterior != null)
			{
				empirePopulation = departmentOfTheInterior.GetPopulationByAffinity(population.Affinity) as PopulationEmpire;
				Diagnostics.Assert(empirePopulation != null);
			}

			// One GuiPopulation object is shared by all of this population's entries. Markers
			// compare these references to find runs.
			GuiPopulation guiPopulation = new GuiPopulation(population, empirePopulation, this.populationOwner != null ? this.populationOwner.Empire : null);
			for (int i = 0; i < populationQuantity; i++)
			{
				this.guiPopulations.Add(guiPopulation);
			}
		}

		// Free slots are computed from the owner's count, less the dragged quantity only when this
		// owner is the drag source. Example: count 5, max 8, dragging 2 gives count 3, so 5 null
		// slots are added.
		int count			= this.populationCount;
		if (DragInfo.DragInProgress && (DragInfo.SourcePopulationOwner == this.populationOwner))
		{
			count -= DragInfo.Quantity;
		}
		// No slots are added when the count already reaches or exceeds the maximum.
		for(int i = count; i < this.populationMaxCount; i++)
		{
			this.guiPopulations.Add(null);
		}
	}

	/// <summary>
	/// Virtual so a subclass can take counts and populations from somewhere other than
	/// populationOwner. It throws if no owner is bound.
	/// </summary>
	protected virtual void GetPopulationOwnerData()
	{
		this.populationCount = this.populationOwner.PopulationCount;
		this.populationMaxCount = this.populationOwner.MaxPopulation;
		this.populationBaseMaxCount = this.populationOwner.BaseMaxPopulation;
		this.populationMap = this.populationOwner.PopulationsByAffinity;
	}

	/// <summary>
	/// Returns null for an index outside the active list, including negative indices.
	/// </summary>
	protected PopulationMarker FindPopulationMarker(int index)
	{
		if (this.populationMarkers != null)
		{
			if (0 <= index && index < this.populationMarkers.Count)
			{
				return this.populationMarkers[index];
			}
		}

		return null;
	}

	protected virtual void ShowPopulationMarkers()
	{
		int rank				= 1;
		GuiPopulation previous  = null;
		for (int i = 0; i < this.guiPopulations.Count; i++)
		{
			// A new reference starts a new run. Its rank starts at GetCount(), or at 1 for a null
			// slot, and each repeat lowers it by one. If GetCount() returns 3, three entries get
			// ranks 3, 2, 1.
			if (this.guiPopulations[i] != previous)
			{
				previous		= this.guiPopulations[i];
				rank			= (previous != null)? previous.GetCount() : 1;
			}
			else
			{
				rank--;
			}
			PopulationMarker populationMarker = this.RetrievePopulationMarker(this.guiPopulations[i], rank, i);
			// Sibling order is set to the list index before the container is sorted, so pooled
			// markers do not keep their old positions.
			populationMarker.transform.SetSiblingIndex(i);
		}
		this.PopMarkersContainer.Sort();
	}

	protected PopulationMarker RetrievePopulationMarker(GuiPopulation guiPopulation, int rank, int index)
	{
		// Pop a marker (we're saving memory by re-using the markers)
		PopulationMarker populationMarker;
		if (this.populationMarkersPool.Count > 0)
		{
			populationMarker = this.populationMarkersPool.Pop();
		}
		else
		{
			populationMarker = this.PopMarkersContainer.InstantiateChild<PopulationMarker>(this.PopMarkerPrefab, "PlanetPopulationMarker");
		}
		// Store the marker in the map of active markers
		this.populationMarkers.Add(populationMarker);

		// Entries at or past the owner's maximum are bound as locked and carry no population. This
		// only happens when population entries outnumber the maximum.
		if (index >= this.populationMaxCount)
		{
			populationMarker.Bind(null, rank, true, this);
		}
		else
		{
			populationMarker.Bind(guiPopulation, rank, false, this);
		}
		populationMarker.RenameGameObject(this.populationOwner);
		populationMarker.AgeTransform.Visible = true;
		return populationMarker;
	}

	protected void HideAllPopulationMarkers()
	{
		// Every active marker is hidden, unbound and pushed to the pool, and then the list is
		// emptied.
		for (int i = 0; i < this.populationMarkers.Count; i++)
		{
			this.populationMarkers[i].AgeTransform.Visible = false;
			this.populationMarkers[i].Unbind();
			this.populationMarkersPool.Push(this.populationMarkers[i]);
		}
		this.populationMarkers.Clear();
	}

	protected virtual bool IsAvailable()
	{
		// The panel is enabled only when it is bound to an owner and the game window's client
		// state is ready.
		return this.populationOwner != null && Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	/// <summary>
	/// Called by name through SendMessage from PopulationMarker.OnDragStartedCb.
	/// </summary>
	private void OnPopulationMarkerDragStarted(PopulationMarker populationMarker)
	{
		if (this.client == null)
		{
			return;
		}

		if (this.populationOwner != null)
		{
			// A drag is refused when the owner forbids moving population, or when the service
			// forbids moving this affinity.
			if (this.populationOwner.CanMovePopulation == false || this.populationsManagementService.CanMovePopulation(populationMarker.GuiPopulation.AffinityName) == false)
			{
				return;
			}
		}

		DragInfo.DragInProgress = true;
		DragInfo.SourcePopulationOwner = this.populationOwner;
		DragInfo.GuiPopulation = populationMarker.GuiPopulation;
		// The marker's rank is the quantity dragged, so grabbing the rank-2 marker of a run moves
		// two units.
		DragInfo.Quantity = populationMarker.Rank;
		DragInfo.TransitingPopulation = new TransitingPopulation(populationMarker.GuiPopulation.AffinityName, populationMarker.Rank, false);
		// The value is reset so that an affinity recorded in an earlier drag does not carry over.
		DragInfo.ReplacedPopulationAffinity = StaticString.Empty;

		this.client.SendMessage("StartDrag");
		// Dirty leads to a rebuild that subtracts the dragged quantity from this panel's display.
		this.Dirty = true;
	}

	private void OnPopulationMarkerMouseEnter(PopulationMarker populationMarker)
	{
		Gui.AddMouseCursorKey("DragDroppable");

		this.HasPopulationHovered = true;
		if (!DragInfo.DragInProgress)
		{
			for (int i = 0; i < this.populationMarkers.Count; i++)
			{
				// Lights the hovered marker and every marker of the same run with a lower rank,
				// which is exactly the set a drag from here would move.
				if ((this.populationMarkers[i].GuiPopulation == populationMarker.GuiPopulation) && this.populationMarkers[i].Rank <= populationMarker.Rank)
				{
					this.populationMarkers[i].AgeTransform.Alpha = HoveredAlpha;
				}
			}
		}
		else
		{
			// During a drag, hovering records the affinity of the population under the cursor as
			// the one that would be replaced.
			DragInfo.ReplacedPopulationAffinity = populationMarker.GuiPopulation.AffinityName;
		}
	}

	private void OnPopulationMarkerMouseLeave(PopulationMarker populationMarker)
	{
		Gui.RemoveMouseCursorKey("DragDroppable");

		this.HasPopulationHovered = false;
		if (!DragInfo.DragInProgress)
		{
			for (int i = 0; i < this.populationMarkers.Count; i++)
			{
				if ((this.populationMarkers[i].GuiPopulation == populationMarker.GuiPopulation) && this.populationMarkers[i].Rank <= populationMarker.Rank)
				{
					this.populationMarkers[i].AgeTransform.Alpha = DefaultAlpha;
				}
			}
		}
	}
	#endregion

	#region Other and/or uncategorized

	/// <summary>
	/// Holds the state of the one drag in progress, shared through PopulationEnumerator.DragInfo.
	/// </summary>
	public class PopulationDragInfo
	{
		#region Fields

		public bool DragInProgress;
		public ICappedPopulationOwner<Population> SourcePopulationOwner;
		public GuiPopulation GuiPopulation;
		public int Quantity;
		public TransitingPopulation TransitingPopulation;
		public StaticString ReplacedPopulationAffinity;

		#endregion
	}

	#endregion
}



public class PopulationMarker : GuiBehaviour
{
	#region Fields

	public bool IsDetailed;
	public AgePrimitiveImage PopulationIcon;
	public AgePrimitiveImage UnmovableIcon;
	public AgePrimitive ColoredPrimitive;
	public AgeTooltip Tooltip;
	public Texture2D LockedIconTexture;
	public GuiHighlightBaseTarget Highlight;

	#endregion

	#region Private Fields

	/// <summary>
	/// Taken from the children in Awake. It may be null, and every use of it checks for that.
	/// </summary>
	protected AgeControlDragArea hoverDragArea;
	protected PopulationEnumerator parent;

	#endregion

	#region Public Properties

	public GuiPopulation GuiPopulation { get; protected set; }
	public int Rank { get; protected set; }
	public bool Locked { get; protected set; }

	#endregion

	#region Public Methods

	/// <summary>
	/// Null guiPopulation marks a free slot or, with locked set, a locked slot. Both are disabled
	/// and tinted, and only the detailed variant changes icon and tooltip.
	/// </summary>
	public virtual void Bind(GuiPopulation guiPopulation, int rank, bool locked, PopulationEnumerator parent)
	{
		this.GuiPopulation = guiPopulation;
		this.Rank = rank;
		this.Locked = locked;
		this.parent = parent;

		if (this.IsDetailed)
		{
			// Detailed markers reset the tooltip to follow the mouse, because a previous locked
			// binding may have anchored it below the icon.
			this.Tooltip.Anchor = null;
			this.Tooltip.AnchorMode = AgeTooltipAnchorMode.MouseCursor;
		}

		if (this.GuiPopulation == null)
		{
			this.AgeTransform.Enable = false;
			if (locked)
			{
				this.ColoredPrimitive.TintColor = this.parent.PopulationLockedColor;
				if (this.IsDetailed)
				{
					this.PopulationIcon.Image = this.LockedIconTexture;
					this.Tooltip.Anchor = this.PopulationIcon.AgeTransform;
					this.Tooltip.AnchorMode = AgeTooltipAnchorMode.BottomOf;
					this.Tooltip.Class = "Simple";
					this.Tooltip.Content = "%PopulationEnumeratorLockedDescription";
				}
			}
			else
			{
				this.ColoredPrimitive.TintColor = this.parent.PopulationEmptyColor;

				if (this.IsDetailed)
				{
					this.PopulationIcon.Image = null;
					this.Tooltip.Class = "Population";
					this.Tooltip.Content = string.Empty;
					this.Tooltip.Target = null;
				}
			}
		}
		else
		{
			// Disabled only for a detailed marker whose population is unmovable. Compact markers
			// with a population stay enabled.
			this.AgeTransform.Enable = ((guiPopulation.Population == null) || (this.IsDetailed == false) || (guiPopulation.Population.PopulationDefinition.IsUnmovable == false));

			if (this.IsDetailed)
			{
				this.PopulationIcon.Image = this.GuiPopulation.GetImage(Gui.ImageSize.Small);
				this.Tooltip.Class = "Population";
				this.Tooltip.Content = this.GuiPopulation.Title;
				this.Tooltip.Target = this.GuiPopulation;
				this.Tooltip.Context = this.GuiPopulation.EmpirePopulationSimulationObject;
			}

			if (this.GuiPopulation.IsParasiting)
			{
				this.ColoredPrimitive.TintColor = this.parent.PopulationParasiteColor;
			}
			else
			{
				this.ColoredPrimitive.TintColor = this.parent.PopulationNormalColor;
			}
		}

		if (this.UnmovableIcon != null)
		{
			this.UnmovableIcon.Visible = (this.GuiPopulation != null) && (this.GuiPopulation.Population.PopulationDefinition.IsUnmovable);
		}

		// If the pointer is already over the drag area when the marker is rebound, the cursor key
		// is added again, matching its removal in Unbind.
		if (this.GuiPopulation != null && this.hoverDragArea != null && this.hoverDragArea.Hovered)
		{
			Gui.AddMouseCursorKey("DragDroppable");
		}

		if (Highlight != null)
		{
			Highlight.Specify(rank.ToString());
		}
	}

	public virtual void Unbind()
	{
		if (this.Highlight != null)
		{
			this.Highlight.Unregister();
		}

		if (this.IsDetailed)
		{
			this.Tooltip.ReleaseData();
		}

		if (this.GuiPopulation != null && this.hoverDragArea != null && this.hoverDragArea.Hovered)
		{
			Gui.RemoveMouseCursorKey("DragDroppable");
		}
		this.GuiPopulation = null;
		// A rank of -1 and a null parent mean an unbound marker. The callbacks below then send
		// nothing.
		this.Rank = -1;
		this.parent = null;
	}

	/// <summary>
	/// Empty here. Subclasses may name the game object after the owner.
	/// </summary>
	public virtual void RenameGameObject(ICappedPopulationOwner<Population> populationOwner)
	{
	}

	#endregion

	#region Unity Lifecycle

	protected override void Awake()
	{
		base.Awake();
		this.hoverDragArea = this.GetComponentInChildren<AgeControlDragArea>();
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Forwards to the parent panel by method name only while the marker holds a population, so
	/// empty and locked slots never start drags or hover effects.
	/// </summary>
	private void OnDragStartedCb(GameObject obj = null)
	{
		if (this.GuiPopulation != null && this.parent != null)
		{
			this.parent.SendMessage("OnPopulationMarkerDragStarted", this);
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.GuiPopulation != null && this.parent != null)
		{
			this.parent.SendMessage("OnPopulationMarkerMouseEnter", this);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.GuiPopulation != null && this.parent != null)
		{
			this.parent.SendMessage("OnPopulationMarkerMouseLeave", this);
		}
	}

	#endregion
}
