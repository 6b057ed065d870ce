/*
 * Describes the cooldown and cost of changing the inspected empire's play deck, and offers a
 * button that opens the deck window. The panel sets Dirty on empire refreshes, treasury resource
 * changes, the end of a treasury resource collection pass, and encounter repository changes. Load
 * takes a weak reference to the encounter repository service and subscribes through it, and Unload
 * clears the reference, which unsubscribes. Bind sets the empire and then its treasury, and Unbind
 * clears them in reverse order. Each setter moves its handlers from the old object to the new one.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class MilitaryPlayCardDeckSidePanel : SidePanel
{
	public AgePrimitiveLabel Description;

	public AgeTransform OpenDeckPanelButton;

	private Empire privateInspectedEmpire;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		set
		{
			// The Refreshed handler is detached from the previous empire before the new one is
			// stored.
			if (this.InspectedEmpire != null)
			{
				this.InspectedEmpire.Refreshed -= this.Empire_Refreshed;
			}
			this.privateInspectedEmpire = value;
			if (this.InspectedEmpire != null)
			{
				this.InspectedEmpire.Refreshed += this.Empire_Refreshed;
			}
		}
	}

	public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			// The event is touched only when both the weak reference and its current target are
			// non-null. A reference whose target is already gone is replaced without detaching
			// anything.
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				// Both treasury handlers are detached together before the field changes, and
				// attached together afterwards.
				this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	public override void Load()
	{
		base.Load();
		this.EncounterRepositoryService = Services.GetServiceWeakRef<IEncounterRepositoryService>();
	}

	public override void Unload()
	{
		// The service reference is cleared before base.Unload, so the repository handler is
		// detached first.
		this.EncounterRepositoryService = null;
		base.Unload();
	}

	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
		// GetAgency is called on the empire just set, so a null empire cannot be bound here.
		this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.DepartmentOfTheTreasury = null;
		this.InspectedEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Without an empire, the panel logs a warning and keeps its previous text and height.
		if (this.InspectedEmpire == null)
		{
			Gui.LogWarning("Trying to refresh MilitaryPlayCardDeckSidePanel without any InspectedEmpire");
			return;
		}
		// The property is cast to int, which truncates it. For example, 2.7 becomes 2 turns.
		int remainingTurns = (int)this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns);
		string str = Gui.FormatCosts(this.InspectedEmpire.GetAgency<DepartmentOfDefense>().PlayDeck.Costs, this.InspectedEmpire, null);
		// The no-cooldown text is shown when no turns remain or when the formatted deck costs are
		// empty. Otherwise the turn count and the costs are inserted.
		if (remainingTurns == 0 || string.IsNullOrEmpty(str))
		{
			this.Description.Text = Gui.Localize("%MilitarySidePlayCardNoCooldownDescription");
		}
		else
		{
			this.Description.Text = Gui.Localize("%MilitarySidePlayCardCooldownDescription", new object[]
			{
				remainingTurns.ToString(),
				str
			});
		}
		this.ContentGroup.ArrangeChildren(false);
		// The panel height is copied from the content group after arranging, so it follows the
		// length of the description.
		base.AgeTransform.Height = this.ContentGroup.Height;
		this.OpenDeckPanelButton.AgeTooltip.Content = Gui.Localize("%MilitarySidePlayCardOpenDeckPanelDescription");
	}

	private void OnOpenDeckPanelCb(UnityEngine.GameObject obj = null)
	{
		Gui.GuiService.ShowWindow<PlayCardDeckModalWindow>(false);
	}

	private void Empire_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		this.Dirty = true;
	}
}
