/*
 * Lets the player pick one of their colonized star systems from a GuiTable. The caller supplies
 * delegates that filter the list, explain why a system cannot be chosen, and receive the final
 * choice. On show, the systems come from the player empire's DepartmentOfTheInterior, and the
 * window subscribes to changes in that collection and to end-turn state changes so the list and
 * Validate button stay current. On end hide, those subscriptions and all three delegates are
 * cleared, so they must be set again before each showing. A tutorial key derived from Purpose
 * exists only while the window is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#pragma warning disable 414, 618, 649

public class SystemSelectionModalWindow : GuiModalWindow
{
	public GuiTable GuiTable;
	public AgeControlButton ValidateButton;
	public Empire PlayerEmpire;

	/// <summary>
	/// The department's live collection, read in OnBeginShow and cleared in OnEndHide.
	/// </summary>
	private ReadOnlyCollection<ColonizedStarSystem> colonizedStarSystems;
	private TableGuiElement tableGuiElement;
	private DepartmentOfTheInterior departmentOfTheInterior;
	private IEndTurnService endTurnService;
	/// <summary>
	/// Key added to the tutorial service while shown; null or empty when none is held.
	/// </summary>
	private string tutorialKey;

	public event Action OnCanceled;

	public delegate bool InclusionDelegate(ColonizedStarSystem colonizedStarSystem);

	public delegate void SelectionDelegate(ColonizedStarSystem colonizedStarSystem);

	/// <summary>
	/// An empty failDescription marks the system as selectable. Any other text disables its row and
	/// becomes that row's tooltip.
	/// </summary>
	public delegate bool ValidationDelegate(ColonizedStarSystem colonizedStarSystem, out string failDescription);

	public InclusionDelegate IncludedDelegate { get; set; }

	public ValidationDelegate ValidDelegate { get; set; }

	public SelectionDelegate SelectDelegate { get; set; }

	public StaticString Purpose { get; set; }

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.tableGuiElement = Gui.GetGuiElement((StaticString)"SystemListTable") as TableGuiElement;
		Gui.AssertNotNull(this.tableGuiElement);
		this.GuiTable.Bind(base.gameObject, this.tableGuiElement, true, true, false, false);
	}

	protected override void Unload()
	{
		base.Unload();
		this.UnregisterHighlights();
		this.GuiTable.Unbind();
		this.tableGuiElement = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.departmentOfTheInterior = this.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
		this.colonizedStarSystems = this.departmentOfTheInterior.ColonizedStarSystems;
		// The collection-change handler is removed in OnEndHide, which uses this same
		// departmentOfTheInterior reference.
		this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_StarSystemsCollectionChanged;
		this.EndTurnService = Services.GetService<IEndTurnService>();
		if (this.colonizedStarSystems == null)
		{
			Gui.GuiService.HideWindow(this, true);
		}
		this.GuiTable.BeginShow();
		this.Dirty = true;
		this.AddTutorialKeyIFN();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.GuiTable.BeginHide();
	}

	protected override void OnEndHide()
	{
		this.RemoveTutorialKeyIFN();
		this.EndTurnService = null;
		this.UnregisterHighlights();
		this.GuiTable.EndHide();
		this.colonizedStarSystems = null;
		// Every callback is cleared here, so a reused window keeps no delegates from a previous
		// caller.
		this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_StarSystemsCollectionChanged;
		this.departmentOfTheInterior = null;
		this.IncludedDelegate = null;
		this.ValidDelegate = null;
		this.SelectDelegate = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		List<GuiTable.GuiTableEntry> entries = new List<GuiTable.GuiTableEntry>();
		string failureDescription = string.Empty;
		foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystems)
		{
			// Systems rejected by IncludedDelegate get no row.
			if (this.IncludedDelegate != null && !this.IncludedDelegate(colonizedStarSystem))
			{
				continue;
			}
			if (this.ValidDelegate != null)
			{
				// Only the description is used; the return value is not read. The same local
				// receives the out value for each system.
				this.ValidDelegate(colonizedStarSystem, out failureDescription);
				entries.Add(new GuiColonizedStarSystemObject(new GuiColonizedStarSystem(colonizedStarSystem), failureDescription));
			}
		}
		this.GuiTable.Refresh(entries);
		this.RegisterHighlights();
		// Validate is usable only with a selected line and while the client state is ready.
		this.ValidateButton.AgeTransform.Enable = this.GuiTable.SelectedLine != null && Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	/// <summary>
	/// Listeners to OnCanceled are raised after the base cancel handling.
	/// </summary>
	protected override void OnCancelCb(GameObject obj = null)
	{
		base.OnCancelCb(obj);
		if (this.OnCanceled != null)
		{
			this.OnCanceled();
		}
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		this.PlayerEmpire = empire;
		Gui.GuiService.HideWindow(this, false);
	}

	private void OnLineSelection(GuiTableLine line)
	{
		this.ValidateButton.AgeTransform.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	/// <summary>
	/// Double-clicking a system row has the same effect as Validate: SelectDelegate receives the
	/// system and the window closes.
	/// </summary>
	private void OnLineDoubleClick(GuiTableLine line)
	{
		if (this.GuiTable.SelectedLine != null && this.GuiTable.SelectedLine.Data is GuiColonizedStarSystem)
		{
			this.SelectDelegate((this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem).ColonizedStarSystem);
			Gui.GuiService.HideWindow(this, false);
		}
	}

	private void OnValidateCb(GameObject obj = null)
	{
		if (this.GuiTable.SelectedLine != null && this.GuiTable.SelectedLine.Data is GuiColonizedStarSystem)
		{
			this.SelectDelegate((this.GuiTable.SelectedLine.Data as GuiColonizedStarSystem).ColonizedStarSystem);
			Gui.GuiService.HideWindow(this, false);
			Gui.PlaySound(4186688846u);
		}
	}

	private void DepartmentOfTheInterior_StarSystemsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Each line holding a system with a non-empty localized name has its highlight target named
	/// after that system. UnregisterHighlights undoes this for lines with a highlightable element
	/// name.
	/// </summary>
	private void RegisterHighlights()
	{
		foreach (GuiTableLine line in this.GuiTable.GetComponentsInChildren<GuiTableLine>())
		{
			GuiColonizedStarSystem guiColonizedStarSystem = line.Data as GuiColonizedStarSystem;
			if (guiColonizedStarSystem == null || string.IsNullOrEmpty(guiColonizedStarSystem.LocalizedName))
			{
				continue;
			}
			GuiHighlightBaseTarget highlightTarget = line.GetComponent<GuiHighlightBaseTarget>();
			if (null != highlightTarget)
			{
				highlightTarget.Specify(guiColonizedStarSystem.LocalizedName);
			}
		}
	}

	private void UnregisterHighlights()
	{
		foreach (GuiTableLine line in this.GuiTable.GetComponentsInChildren<GuiTableLine>())
		{
			if (string.IsNullOrEmpty(line.HighlightableElementName))
			{
				continue;
			}
			GuiHighlightBaseTarget highlightTarget = line.GetComponent<GuiHighlightBaseTarget>();
			if (null != highlightTarget)
			{
				highlightTarget.Unregister();
			}
		}
	}

	/// <summary>
	/// Does nothing if a key is already held or Purpose is empty. Otherwise it adds a key built
	/// from Purpose, e.g. Purpose "Colonize" gives "SystemSelectionModalWindow_Colonize".
	/// </summary>
	private void AddTutorialKeyIFN()
	{
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			return;
		}
		if (StaticString.IsNullOrEmpty(this.Purpose))
		{
			return;
		}
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		this.tutorialKey = string.Format("SystemSelectionModalWindow_{0}", this.Purpose);
		tutorialManagementService.AddKey((StaticString)this.tutorialKey);
	}

	/// <summary>
	/// The key is set back to null after removal, so the next showing can add it again.
	/// </summary>
	private void RemoveTutorialKeyIFN()
	{
		if (string.IsNullOrEmpty(this.tutorialKey))
		{
			return;
		}
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.RemoveKey((StaticString)this.tutorialKey);
		this.tutorialKey = null;
	}

	/// <summary>
	/// On these two turn states the Validate button is re-evaluated against client readiness
	/// without rebuilding the table.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.OnLineSelection(this.GuiTable.SelectedLine);
		}
	}

	private class GuiColonizedStarSystemObject : GuiTable.GuiTableEntry
	{
		private string failureDescription = string.Empty;

		/// <summary>
		/// A row is enabled exactly when failureDescription is null or empty; that flag goes to the
		/// base entry.
		/// </summary>
		public GuiColonizedStarSystemObject(GuiColonizedStarSystem colonizedStarSystem, string failureDescription) : base(colonizedStarSystem, string.IsNullOrEmpty(failureDescription))
		{
			this.failureDescription = failureDescription;
		}

		public GuiColonizedStarSystemObject(GuiColonizedStarSystem colonizedStarSystem) : this(colonizedStarSystem, string.Empty)
		{
		}

		public override void OnBind(GuiTableLine line)
		{
			base.OnBind(line);
			// Disabled rows show the failure text as a simple tooltip with no target.
			if (line.Tooltip != null && !this.Enabled)
			{
				line.Tooltip.Content = this.failureDescription;
				line.Tooltip.Target = null;
				line.Tooltip.Class = "Simple";
				line.Tooltip.AgeTransform.Visible = true;
			}
		}
	}
}
