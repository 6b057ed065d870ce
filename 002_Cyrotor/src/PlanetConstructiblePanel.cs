/*
 * Lists the constructibles of one category (planet improvements, anomaly reductions or
 * terraformation) that the player's empire can build on a colonized planet, and queues the one
 * clicked as a construction order. BindPlanet must run before the panel refreshes, because it sets
 * the planet, the colonized planet, the department of industry and the category. The Planet and
 * DepartmentOfIndustry setters hook events that close the panel by sending
 * "OnCloseConstructiblePanel" to Client. Showing the panel subscribes to turn-state changes, which
 * mark it dirty. The end of hiding drops that subscription and unbinds everything. A click on an
 * item can ask for confirmation first; the item is kept until the answer arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetConstructiblePanel : GuiPanel
{
	public PlanetConstructiblePanel.ConstructionMode Mode { get; private set; }

	public GameObject Client { get; set; }

	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}
		// Moves the colonized-planet handler from the old planet to the new one, so only the bound
		// planet can close the panel; setting null simply detaches it.
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged -= this.Planet_OnColonizedPlanetChanged;
			}
			this.privatePlanet = value;
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
			}
		}
	}

	public ColonizedPlanet ColonizedPlanet { get; private set; }

	private DepartmentOfIndustry DepartmentOfIndustry
	{
		get
		{
			return this.privateDepartmentOfIndustry;
		}
		// Swaps construction-change handlers for three definition types. Anomaly reductions are
		// not among them. Assigning null, as UnbindPlanet does, removes the handlers. Any such
		// change closes the panel rather than refreshing it.
		set
		{
			if (this.privateDepartmentOfIndustry != null)
			{
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetActionImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
			}
			this.privateDepartmentOfIndustry = value;
			if (this.privateDepartmentOfIndustry != null)
			{
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetActionImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		// Same detach-then-attach pattern as the other setters; it is assigned only between
		// OnBeginShow and OnEndHide.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	public void BindPlanet(Planet planet, PlanetConstructiblePanel.ConstructionMode constructionMode)
	{
		// Preconditions: the planet is colonized, and its owner is the player's own empire.
		Gui.AssertNotNull(planet);
		Gui.AssertNotNull(planet.ColonizedPlanet);
		Gui.AssertNotNull<Empire>(planet.ColonizedPlanet.Empire);
		Gui.Assert(planet.ColonizedPlanet.Empire == Gui.PlayerEmpire);
		// The title key is built from the mode name; for example, Terraformation gives
		// "%PlanetConstructiblePanelTerraformationTitle".
		this.TitleLabel.Text = "%PlanetConstructiblePanel" + constructionMode.ToString() + "Title";
		this.Planet = planet;
		this.ColonizedPlanet = planet.ColonizedPlanet;
		this.DepartmentOfIndustry = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>();
		this.Mode = constructionMode;
		// Each of the three modes maps to one category. The one-element array is the form that
		// GetAvailableConstructibles takes in Refresh, and the single value is what
		// OnClickConstructibleItem compares against.
		if (this.Mode == PlanetConstructiblePanel.ConstructionMode.Improvements)
		{
			this.constructibleCategory = PlanetImprovementDefinition.ReadOnlyCategory;
		}
		else if (this.Mode == PlanetConstructiblePanel.ConstructionMode.Anomalies)
		{
			this.constructibleCategory = AnomalyReductionDefinition.ReadOnlyCategory;
		}
		else if (this.Mode == PlanetConstructiblePanel.ConstructionMode.Terraformation)
		{
			this.constructibleCategory = PlanetTerraformationDefinition.ReadOnlyCategory;
		}
		this.constructibleCategories = new StaticString[]
		{
			this.constructibleCategory
		};
	}

	public void UnbindPlanet()
	{
		foreach (StarSystemConstructibleItem starSystemConstructibleItem in this.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true))
		{
			starSystemConstructibleItem.Unbind();
		}
		this.DepartmentOfIndustry = null;
		this.ColonizedPlanet = null;
		this.Planet = null;
		// Clears the item that was kept while waiting for a confirmation answer.
		this.selectedConstructibleItem = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Subscribing only while the panel is shown limits dirty-marking to the time when the
		// panel is visible.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.PanelAnimator.StartAllModifiers(true, false);
	}

	protected override void OnBeginHide(bool instant)
	{
		// Starts the same animator that OnBeginShow starts, here with false as its first argument.
		this.PanelAnimator.StartAllModifiers(false, false);
		base.OnBeginHide(instant);
		Gui.PlaySound(3182103545u);
	}

	protected override void OnEndHide()
	{
		// Releasing and unbinding wait until the hide has finished, so the panel keeps its data
		// during the hide.
		this.EndTurnService = null;
		this.UnbindPlanet();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Refresh does nothing useful without a bound planet, so it logs and stops.
		if (this.ColonizedPlanet == null)
		{
			Gui.LogError("Trying to refresh StarSystemConstructiblePanel without any ColonizedPlanet");
			return;
		}
		Gui.AssertNotNull<Empire>(this.ColonizedPlanet.Empire);
		// Only constructibles in the single category chosen by BindPlanet are requested, with the
		// Discard construction flag passed along.
		IEnumerable<IConstructible> availableConstructibles = this.DepartmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, this.constructibleCategories, new string[]
		{
			ConstructionFlags.Discard
		});
		List<IGuiConstructible> guiConstructibles = new List<IGuiConstructible>();
		foreach (IConstructible constructible in availableConstructibles)
		{
			guiConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructible));
		}
		// Every existing item is unbound before rebinding, so items beyond the new count do not
		// stay bound to old constructibles.
		foreach (AgeTransform ageTransform in this.ConstructibleTable.Children)
		{
			StarSystemConstructibleItem component = ageTransform.GetComponent<StarSystemConstructibleItem>();
			if (null != component)
			{
				component.Unbind();
			}
		}
		// ReserveChildren sizes the table for the wrapped list, and RefreshChildrenIList then
		// calls RefreshConstructibleItem for each entry with its index.
		this.ConstructibleTable.ReserveChildren(guiConstructibles.Count, this.ConstructiblePrefab, "Item");
		this.ConstructibleTable.RefreshChildrenIList<IGuiConstructible>(guiConstructibles, new AgeTransform.RefreshTableItem<IGuiConstructible>(this.RefreshConstructibleItem));
		this.ConstructibleTable.ArrangeChildren(false);
		// The table accepts clicks only when the client state is ready; turn-state changes mark
		// the panel dirty so this is checked again.
		this.ConstructibleTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		// Layout: the table sits 1 px below the title group. The panel height is title + 1 + table
		// + 1; for example, a title of 40 and a table of 200 give 242. The first modifier item's
		// first value gets that height so the show and hide animation uses the current size.
		this.ConstructibleTable.Y = this.TitleGroup.Height + 1f;
		this.PanelAnimator.Height = this.TitleGroup.Height + 1f + this.ConstructibleTable.Height + 1f;
		AgeModifierItem ageModifierItem = this.PanelAnimator.AgeFirstModifierSet.ModifierItems[0];
		ageModifierItem.SetValue(0, this.PanelAnimator.Height);
		base.AgeTransform.Height = this.PanelAnimator.Height;
	}

	private void RefreshConstructibleItem(AgeTransform tableitem, IGuiConstructible guiConstructible, int index)
	{
		StarSystemConstructibleItem component = tableitem.GetComponent<StarSystemConstructibleItem>();
		if (null != component)
		{
			// The width is set before Bind and RefreshContent, so the title wraps to the panel
			// width. It is truncated only when the wrapped text is longer than two lines.
			component.AgeTransform.Width = base.AgeTransform.Width;
			component.Bind(guiConstructible, this.ColonizedPlanet, base.gameObject);
			component.RefreshContent();
			component.Title.AutoTruncate = (component.Title.TextLines.Count > 2);
		}
	}

	private void OnClickConstructibleItem(StarSystemConstructibleItem constructibleItem)
	{
		// Looks through the star system's queue for a pending construction of the same category,
		// on this same planet, that already has investment. Only the first match triggers a
		// message, which names both the existing construction and the new one.
		bool needsConfirmation = false;
		ConstructionQueue constructionQueue = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(this.ColonizedPlanet.ColonizedStarSystem);
		foreach (Construction construction in constructionQueue.PendingConstructions)
		{
			if (construction.ConstructibleElement.Category == this.constructibleCategory && construction.ConstructionContext.GUID == this.ColonizedPlanet.GUID && construction.IsAlreadyInvested)
			{
				needsConfirmation = true;
				this.selectedConstructibleItem = constructibleItem;
				Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelConstructionConfirmation", new object[]
				{
					Gui.Localize(Gui.GetTitle(construction.ConstructibleElement.Name)),
					Gui.Localize(constructibleItem.GuiConstructible.Title)
				}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelConstruction), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				break;
			}
		}
		// Without a conflict, the order is posted right away. The planet GUID fills both the
		// construction's location and its context, the construction is acknowledged on the star
		// system screen, and Client is asked to close the panel.
		if (!needsConfirmation)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderQueueConstruction(activePlayerController.Empire.Index, this.ColonizedPlanet.GUID, constructibleItem.GuiConstructible.Constructible.Name, this.ColonizedPlanet.GUID);
			activePlayerController.PostOrder(order);
			Gui.GuiService.GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(constructibleItem.AgeTransform, constructibleItem.Icon.Image);
			this.Client.SendMessage("OnCloseConstructiblePanel");
		}
	}

	private void OnConfirmCancelConstruction(object sender, MessageBoxResultEventArgs e)
	{
		// Only Ok queues the stored item, using the same steps as the direct path; any other
		// result leaves the panel open.
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderQueueConstruction(activePlayerController.Empire.Index, this.ColonizedPlanet.GUID, this.selectedConstructibleItem.GuiConstructible.Constructible.Name, this.ColonizedPlanet.GUID);
			activePlayerController.PostOrder(order);
			Gui.GuiService.GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(this.selectedConstructibleItem.AgeTransform, this.selectedConstructibleItem.Icon.Image);
			this.Client.SendMessage("OnCloseConstructiblePanel");
		}
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		this.Client.SendMessage("OnCloseConstructiblePanel");
	}

	private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		this.Client.SendMessage("OnCloseConstructiblePanel");
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only these two turn states mark the panel dirty; the next Refresh re-evaluates whether
		// the table is enabled.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}

	public AgeTransform PanelAnimator;

	public AgeTransform TitleGroup;

	public AgeTransform ConstructibleTable;

	public Transform ConstructiblePrefab;

	public AgePrimitiveLabel TitleLabel;

	private Planet privatePlanet;

	private DepartmentOfIndustry privateDepartmentOfIndustry;

	private StaticString constructibleCategory;

	private StaticString[] constructibleCategories;

	/// <summary>
	/// Set only while a confirmation message is waiting for its answer.
	/// </summary>
	private StarSystemConstructibleItem selectedConstructibleItem;

	private IEndTurnService privateEndTurnService;

	public enum ConstructionMode
	{
		Improvements,
		Anomalies,
		Terraformation
	}
}
