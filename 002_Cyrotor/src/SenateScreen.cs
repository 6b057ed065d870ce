/*
 * Shows one empire's senate through four child panels and three side panels, which Load creates
 * from prefabs inside the side-panel window. OnPlayerEmpireChanged unbinds every panel, clears the
 * senate, treasury and interior references, then fetches them from the new empire and binds again.
 * The Senate and DepartmentOfTheTreasury setters move event subscriptions from the old object to
 * the new one. The event handlers only mark the affected panels dirty, and Refresh marks all seven
 * dirty. Load must run before showing or binding, since the side-panel fields are null until then,
 * and Unload nulls them again.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
#endregion

public class SenateScreen : GuiScreen, IGameplayLockedScreen
{
	/// <summary>
	/// Orders politics by descending support; the dictionary indexer throws KeyNotFoundException if
	/// either politics has no entry.
	/// </summary>
	public class PoliticsSupportComparer : IComparer<GuiPolitics> {
		private Dictionary<GuiPolitics, float> supportByPolitics;
		
		public PoliticsSupportComparer(Dictionary<GuiPolitics, float> supportByPoliticsDictionary) {
			supportByPolitics = supportByPoliticsDictionary;
		}

		public int Compare(GuiPolitics x, GuiPolitics y) {
			// Negating CompareTo reverses the order: with supports 0.6 and 0.4, CompareTo returns
			// a positive value, the negation makes it negative, and the 0.6 politics sorts first.
			return -supportByPolitics[x].CompareTo(supportByPolitics[y]);
		}
	}

	/// <summary>
	/// Orders politics by descending representative count.
	/// </summary>
	public class PoliticsRepresentativeComparer : IComparer<GuiPolitics> {
		private Dictionary<GuiPolitics, int> representativeByPolitics;
		
		public PoliticsRepresentativeComparer (Dictionary<GuiPolitics, int> supportByPoliticsDictionary) {
			representativeByPolitics = supportByPoliticsDictionary;
		}
		
		public int Compare(GuiPolitics x, GuiPolitics y) {
			// TryGetValue writes 0 when the key is missing, so a politics without an entry counts
			// as having no representatives instead of throwing.
			int representativesX = 0, representativesY = 0;
			representativeByPolitics.TryGetValue(x, out representativesX);
			representativeByPolitics.TryGetValue(y, out representativesY);
			return -representativesX.CompareTo(representativesY);
		}
	}

    /// <summary>
    /// Prefabs that Load passes to the side-panel window to create the three side panels.
    /// </summary>
    public Transform GovernmentTypeSidePanelPrefab;
	public Transform NextElectionSidePanelPrefab;
	public Transform SupportHistorySidePanelPrefab;
	
    public PoliticalAssemblyPanel PoliticalAssemblyPanel;
	public SenatorsPanel SenatorsPanel;
	public ActiveLawsPanel ActiveLawsPanel;
	public PopulationCensusPanel PopulationCensusPanel;
						
	private GovernmentTypeSidePanel governmentTypeSidePanel;
	private NextElectionSidePanel nextElectionSidePanel;
	private SupportHistorySidePanel supportHistorySidePanel;
	
	/// <summary>
	/// Backing field for Senate; assign through the property so that event handlers follow the
	/// value.
	/// </summary>
	private Senate privateSenate;
	
	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;


	/// <summary>
	/// Set and cleared only in OnPlayerEmpireChanged; IsAccessible reads it.
	/// </summary>
	private DepartmentOfTheInterior inspectedDepartmentOfTheInterior;
	
	private Empire privateInspectedEmpire;
	
	/// <summary>
	/// Lazily built cache for SupportThresholds, reset to null by Unload.
	/// </summary>
	private float[] supportThresholds;

	public Empire InspectedEmpire
	{
		get { return privateInspectedEmpire; }
		private set { privateInspectedEmpire = value; }
	}

	public bool IsAccessible
	{
		get
		{
			// The screen can be opened only when the inspected empire has a home system node;
			// otherwise InaccessibilityFailureInfo reports NoHomeSystem.
			return (inspectedDepartmentOfTheInterior.HomeSystemNode != null);
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoHomeSystem);
		}
	}

	public Senate Senate
	{
		get { return privateSenate; }
		set 
		{
			// Handlers leave the old senate before the new one is stored, so a replaced senate no
			// longer dirties this screen. Assigning the same senate again unsubscribes and
			// resubscribes, so no handler is attached twice.
			if (privateSenate != null)
			{
				privateSenate.OnGovernmentChanged -= Senate_OnGovernmentChanged;
				privateSenate.OnActiveLawCollectionChanged -= Senate_OnActiveLawCollectionChanged;
				privateSenate.Refreshed -= Senate_Refreshed;
				privateSenate.OnElectionResultApplied -= Senate_OnElectionResultApplied;
				privateSenate.OnElectionResultUpdated -= Senate_OnElectionResultUpdated;
			}
			privateSenate = value; 
			if (privateSenate != null) 
			{
				privateSenate.OnGovernmentChanged += Senate_OnGovernmentChanged;
				privateSenate.OnActiveLawCollectionChanged += Senate_OnActiveLawCollectionChanged;
				privateSenate.Refreshed += Senate_Refreshed;
				privateSenate.OnElectionResultApplied += Senate_OnElectionResultApplied;
				privateSenate.OnElectionResultUpdated += Senate_OnElectionResultUpdated;
			}
		}
	}
	
	public float[] SupportThresholds
	{
		get 
		{
			// Built from the support status database on first access. Each definition's MaxValue
			// is treated as a fraction and becomes a rounded percentage, and a negative MaxValue
			// means no upper bound and becomes 100.
			if (this.supportThresholds == null)
			{
				IDatabase<PoliticsSupportStatusDefinition> database = Databases.GetDatabase<PoliticsSupportStatusDefinition>(false);
				PoliticsSupportStatusDefinition[] supportStatusDefinitions = database.GetValues();

				this.supportThresholds = new float[supportStatusDefinitions.Length];

				for (int i = 0; i < supportStatusDefinitions.Length; i++)
				{
					if (supportStatusDefinitions[i].MaxValue < 0)
					{
						this.supportThresholds[i] = 100;
					}
					else
					{
						this.supportThresholds[i] = Mathf.Round(supportStatusDefinitions[i].MaxValue * 100f);
					}
				}

				// Sorting makes the result independent of database order: MaxValues 0.5, -1 and
				// 0.25 give [25, 50, 100].
				Array.Sort(this.supportThresholds);
			}

			Gui.AssertNotNull(this.supportThresholds);
			return this.supportThresholds;
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury 
	{
		get { return privateDepartmentOfTheTreasury; }
		set
		{ 
			// Same unsubscribe-then-subscribe pattern as the Senate setter, for resource change
			// events.
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			privateDepartmentOfTheTreasury = value; 
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	/// <summary>
	/// Forwards the highlight to both panels that display politics; UnhighlightPolitics clears it
	/// by passing null.
	/// </summary>
	public void HighlightPolitics(StaticString politicsName)
	{
		PoliticalAssemblyPanel.HighlightPoliticsScoreAndPieSlice(politicsName);
		SenatorsPanel.HighlightPolitics(politicsName);
	}

	public void UnhighlightPolitics()
	{
		PoliticalAssemblyPanel.HighlightPoliticsScoreAndPieSlice(null);
		SenatorsPanel.HighlightPolitics(null);
	}

	protected override IEnumerator Load()
	{
		// The base load runs first, then the side panels are created, the child panels are loaded,
		// and the button aligners run last.
		yield return base.Load();

        this.governmentTypeSidePanel = this.sidePanelsWindow.AddSidePanel<GovernmentTypeSidePanel>(this.GovernmentTypeSidePanelPrefab);
		this.nextElectionSidePanel = this.sidePanelsWindow.AddSidePanel<NextElectionSidePanel>(this.NextElectionSidePanelPrefab);
		this.supportHistorySidePanel = this.sidePanelsWindow.AddSidePanel<SupportHistorySidePanel>(this.SupportHistorySidePanelPrefab);

		this.PoliticalAssemblyPanel.Load();
		this.SenatorsPanel.Load();
		this.ActiveLawsPanel.Load();
		this.PopulationCensusPanel.Load();

		GuiButtonAligner[] buttonAligners = this.GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}
	}

	/// <summary>
	/// Side panels are removed before their fields are nulled. Clearing supportThresholds makes the
	/// next access rebuild them from the database.
	/// </summary>
	protected override void Unload()
	{
		this.sidePanelsWindow.RemoveSidePanel(this.governmentTypeSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.nextElectionSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.supportHistorySidePanel);
		this.supportHistorySidePanel = null;
		this.governmentTypeSidePanel = null;
		this.nextElectionSidePanel = null;
		this.supportThresholds = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// Marks the screen dirty so that content bound while it was hidden gets refreshed.
		this.Dirty = true;
		this.PoliticalAssemblyPanel.Show();
		this.SenatorsPanel.Show();
		this.ActiveLawsPanel.Show();
		this.PopulationCensusPanel.Show();
		this.sidePanelsWindow.ShowSidePanel(this.governmentTypeSidePanel);
		this.sidePanelsWindow.ShowSidePanel(this.nextElectionSidePanel);
		this.sidePanelsWindow.ShowSidePanel(this.supportHistorySidePanel);
		// The side panels' transition starts only after all three have been shown.
		this.sidePanelsWindow.ShowTransition();
		Gui.PlaySound(3365083740u);
	}

	/// <summary>
	/// Side panels are hidden as soon as hiding begins, while the child panels are hidden only in
	/// OnEndHide.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);

		Gui.PlaySound(3668728984u);
		this.sidePanelsWindow.HideSidePanel(this.governmentTypeSidePanel);
		this.sidePanelsWindow.HideSidePanel(this.nextElectionSidePanel);
		this.sidePanelsWindow.HideSidePanel(this.supportHistorySidePanel);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();

		this.PoliticalAssemblyPanel.Hide();
		this.SenatorsPanel.Hide();
		this.ActiveLawsPanel.Hide();
		this.PopulationCensusPanel.Hide();
	}

	protected override void Refresh()
	{
		base.Refresh();

		// Marks each of the seven panels dirty.
		this.governmentTypeSidePanel.Dirty = true;
		this.nextElectionSidePanel.Dirty = true;
		this.supportHistorySidePanel.Dirty = true;
		this.PoliticalAssemblyPanel.Dirty = true;
		this.SenatorsPanel.Dirty = true;
		this.ActiveLawsPanel.Dirty = true;
		this.PopulationCensusPanel.Dirty = true;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		// Every panel is unbound before the references are cleared and rebound. Setting the
		// properties to null also detaches the event handlers. If the new empire is null,
		// everything stays unbound.
		this.governmentTypeSidePanel.Unbind();
		this.nextElectionSidePanel.Unbind();
		this.supportHistorySidePanel.Unbind();
		this.PoliticalAssemblyPanel.Unbind();
		this.SenatorsPanel.Unbind();
		this.ActiveLawsPanel.Unbind();
		this.PopulationCensusPanel.Unbind();
		this.inspectedDepartmentOfTheInterior = null;
		this.DepartmentOfTheTreasury = null;
		this.Senate = null;
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			Gui.AssertNotNull(departmentOfDomesticAffairs);
			this.Senate = departmentOfDomesticAffairs.Senate;
					
			// The treasury and interior department come from the senate's own empire.
			this.DepartmentOfTheTreasury = this.Senate.Empire.GetAgency<DepartmentOfTheTreasury>();
			this.inspectedDepartmentOfTheInterior = this.Senate.Empire.GetAgency<DepartmentOfTheInterior>();
			this.governmentTypeSidePanel.Bind(this.Senate);
			this.nextElectionSidePanel.Bind(this.Senate);
			this.supportHistorySidePanel.Bind(this.Senate);
			// Only this panel also receives the screen itself, next to the senate.
			this.PoliticalAssemblyPanel.Bind(this.Senate, this);
			this.SenatorsPanel.Bind(this.Senate);
			this.ActiveLawsPanel.Bind(this.Senate);
			// The census panel is bound to the empire rather than the senate.
			this.PopulationCensusPanel.Bind(this.InspectedEmpire);
			this.Dirty = true;
		}
	}

	private void ChangeGovernmentOnClickCb(UnityEngine.Object obj = null)
	{
		// Opens the government modal window when the change-government button is clicked.
		Gui.GuiService.ShowWindow<GovernmentModalWindow>(false);
	}

	private void Senate_OnGovernmentChanged(object sender, GovernmentChangeEventArgs e)
	{
		this.Dirty = true;
	}
	
	private void Senate_OnActiveLawCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
	}
	
	/// <summary>
	/// A senate refresh affects only the active laws panel.
	/// </summary>
	private void Senate_Refreshed(object sender)
	{
		this.ActiveLawsPanel.Dirty = true;
	}
	
	/// <summary>
	/// Resource changes affect the next election panel and the assembly panel.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		this.nextElectionSidePanel.Dirty = true;
		this.PoliticalAssemblyPanel.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		this.nextElectionSidePanel.Dirty = true;
	}
	
	/// <summary>
	/// An applied result also dirties the next election panel, while an updated result (below)
	/// leaves it alone.
	/// </summary>
	private void Senate_OnElectionResultApplied(object sender, ElectionResultEventArgs e)
	{
		this.PoliticalAssemblyPanel.Dirty = true;
		this.SenatorsPanel.Dirty = true;
		this.ActiveLawsPanel.Dirty = true;
		this.nextElectionSidePanel.Dirty = true;
	}

	private void Senate_OnElectionResultUpdated(object sender, ElectionResultEventArgs e)
	{
		this.PoliticalAssemblyPanel.Dirty = true;
		this.SenatorsPanel.Dirty = true;
		this.ActiveLawsPanel.Dirty = true;
	}


	/// <summary>
	/// Acts only in god mode. It adds the descriptor named GovernmentCheatUnlockLawSlots to the
	/// senate of Gui.PlayerEmpire, not of the inspected empire, then refreshes the senate so the
	/// descriptor takes effect. If the descriptor isn't in the database, nothing changes.
	/// </summary>
	private void OnLawCardsTableCb(UnityEngine.GameObject obj = null)
	{
		if(GodGalaxyCursor.IsGuiInGodMode()){
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			SimulationDescriptor value = Databases.GetDatabase<SimulationDescriptor>(false).GetValue((StaticString)"GovernmentCheatUnlockLawSlots");
			if (value != null)
			{
				departmentOfDomesticAffairs.Senate.AddDescriptor(value, false);
				departmentOfDomesticAffairs.Senate.Refresh(false);
			}
		}
	}
}
