/*
 * Runs a marketplace trading panel with one tab per tradable section, a table of items, and a
 * bottom group where the player sets how many units of the selected item to trade. Subclasses
 * supply the sections, item table and trade buttons through the abstract members. This class keeps
 * the tab radios, the selected quantity and its text field in step. Bind attaches the panel to the
 * inspected empire's treasury, whose resource events mark the panel dirty so Refresh rebuilds the
 * table, tabs and bottom group. Quantity changes from clicks, the plus and minus buttons or typed
 * text are clamped between MarketplacePanel.TradableQuantityMinimum and the selected item's stock.
 */
using System.Linq;

public abstract class MarketplaceTradableItemsPanel : MarketplaceBasePanel {
	#region Editor properties
	public UnityEngine.Transform MarketTabRadioPrefab;

	public GuiRadioGroup MarketTabRadiosGroup;

	public AgeTransform MarketTabRadiosTable;

	public AgeTransform QuantityGroup;

	public AgePrimitiveLabel UnitPriceLabel;

	public AgePrimitiveLabel TotalPriceLabel;

	public AgeControlButton TradeButton;

	public AgeControlTextField QuantityTextField;

	public AgeControlButton QuantityMinusButton;

	public AgeControlButton QuantityPlusButton;
	#endregion

	#region Protected dynamic editor properties

	/// <summary>
	/// Captured in Awake; CheckQuantityValidity tints the label red on bad input and restores this
	/// color once the text is valid.
	/// </summary>
	private UnityEngine.Color defaultQuantityLabelTintColor;

	/// <summary>
	/// Backing field for DepartmentOfTheTreasury; assign through the property so the event handlers
	/// follow the treasury.
	/// </summary>
	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	/// <summary>
	/// Backing field for SelectedTradableQuantity; write through the property so the text field is
	/// updated too.
	/// </summary>
	private int privateSelectedTradableQuantity;

	/// <summary>
	/// Sections shown as tabs and indexed by CurrentTabIndex; cleared on Unload.
	/// </summary>
	protected System.Collections.Generic.List<IGuiTradableSection> availableGuiTradableSections = new System.Collections.Generic.List<IGuiTradableSection>();

	protected abstract ITradableItem SelectedTradableItem { get; set; }
	#endregion

	#region Cached properties
	public System.Collections.Generic.List<IGuiTradableSection> AvailableGuiTradableSections {
		get {
			return this.availableGuiTradableSections;
		}
	}

	protected DepartmentOfTheTreasury DepartmentOfTheTreasury {
		get {
			return this.privateDepartmentOfTheTreasury;
		}
		// The setter detaches both handlers from the previous treasury before attaching them to
		// the new one, so rebinding never stacks handlers. Assigning null, as Unbind does, leaves
		// the panel listening to nothing.
		set {
			if (this.privateDepartmentOfTheTreasury != null) {
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			this.privateDepartmentOfTheTreasury = value;
			if (this.privateDepartmentOfTheTreasury != null) {
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	/// <summary>
	/// Index into availableGuiTradableSections; it is changed only through OnTabChanged.
	/// </summary>
	protected int CurrentTabIndex { get; private set; }

	protected IGuiTradableSection CurrentGuiTradableSection {
		get {
			// An out-of-range index, including any index on an empty list, yields null, which
			// RefreshBottomGroup treats as no selection.
			if (this.CurrentTabIndex >= 0 && this.CurrentTabIndex < this.availableGuiTradableSections.Count) {
				return this.availableGuiTradableSections[this.CurrentTabIndex];
			}
			return null;
		}
	}

	protected IGuiTradable SelectedGuiTradable { get; set; }

	protected int SelectedTradableQuantity {
		get {
			return this.privateSelectedTradableQuantity;
		}
		set {
			this.privateSelectedTradableQuantity = value;
			// Every assignment rewrites the quantity text field; Floor on the int value only
			// formats it as a whole number, e.g. 7 becomes "7".
			this.QuantityTextField.ReplaceInputText(UnityEngine.Mathf.Floor(this.privateSelectedTradableQuantity).ToString());
		}
	}

	protected bool TransactionInProgress { get; set; }
	#endregion

	#region Hide/Show
	public override void Unload() {
		base.Unload();
		// After this, a later Show finds an empty list and hides the panel unless sections are
		// supplied again.
		this.availableGuiTradableSections.Clear();
	}
	#endregion

	#region Bind/Unbind
	public override void Bind(MarketplacePanel marketplaceScreen, GuiEmpire inspectedGuiEmpire) {
		base.Bind(marketplaceScreen, inspectedGuiEmpire);
		// The treasury is looked up on the inspected empire once base.Bind has run; assigning it
		// subscribes to its resource events.
		this.DepartmentOfTheTreasury = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfTheTreasury>();
		Gui.AssertNotNull(this.DepartmentOfTheTreasury);
	}

	public override void Unbind() {
		base.Unbind();
		this.DepartmentOfTheTreasury = null;
	}
	#endregion

	#region Refresh Widgets
	public override void Show(bool instant) {
		base.Show(instant);
		// With no sections there is no tab to show, so the panel logs a warning and hides at once.
		if (this.availableGuiTradableSections.Count == 0) {
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Gui, "No available gui tradable categories for the panel " + this.name);
			this.Hide(true);
			return;
		}
	}

	public override void RefreshInteraction() {
		base.RefreshInteraction();
		// Tab radios and trade buttons are rebuilt only while the panel is visible.
		if (base.Shown == false) {
			return;
		}
		this.RefreshMarketTabRadios();
		this.RefreshTradeButtons();
	}

	public virtual void OnClickTradableItem(ITradableItem item, int quantity) {
		// quantity is a delta added to the current amount, then clamped to the minimum and the
		// selected item's stock; e.g. current 3, delta 5 and stock 6 give 6.
		this.SelectedTradableQuantity = UnityEngine.Mathf.Clamp(this.SelectedTradableQuantity + quantity, MarketplacePanel.TradableQuantityMinimum, this.SelectedGuiTradable.Quantity);
		this.RefreshBottomGroup();
	}

	protected override void Awake() {
		base.Awake();
		this.defaultQuantityLabelTintColor = this.QuantityTextField.Label.TintColor;
	}

	protected override void Refresh() {
		base.Refresh();
		// Order is table, then tabs, then bottom group; RefreshMarketTabRadios may switch tabs,
		// which marks the panel dirty again.
		this.RefreshTradableItemsTable();
		this.RefreshMarketTabRadios();
		this.RefreshBottomGroup();
	}

	protected virtual void RefreshBottomGroup() {
		if (this.CurrentGuiTradableSection != null && this.SelectedGuiTradable != null) {
			this.UnitPriceLabel.Text = "[dustColored] " + Gui.FormatAmount(this.SelectedGuiTradable.UnitPrice, true, false, false);
			// The quantity controls are enabled only when the current section's table has a column
			// named "Quantity".
			this.QuantityGroup.Enable = (new System.Collections.Generic.List<TableGuiElement.ColumnInfo>(this.CurrentGuiTradableSection.TradableSectionGuiElement.TableGuiElement.Columns)).Any(match => match.Name == "Quantity");
			// Commits or reverts the typed text before the button states below read
			// SelectedTradableQuantity.
			this.ChangeQuantityIfValid();
			this.QuantityMinusButton.Enable = this.SelectedTradableQuantity > MarketplacePanel.TradableQuantityMinimum;
			this.QuantityPlusButton.Enable = this.SelectedTradableQuantity < this.SelectedGuiTradable.Quantity;
		} else {
			this.UnitPriceLabel.Text = "-";
			// With no section or no selected item, the quantity resets to 0 and all quantity
			// controls are disabled.
			this.SelectedTradableQuantity = 0;
			this.QuantityGroup.Enable = false;
			this.QuantityMinusButton.Enable = false;
			this.QuantityPlusButton.Enable = false;
		}
		this.RefreshTradeButtons();
	}
	#endregion

	#region Callbacks
	protected void OnTransactionOrderCompleted(object sender, TicketRaisedEventArgs ticketRaisedEventArgs) {
		this.TransactionInProgress = false;
		this.MarketplaceScreen.DirtyInteraction = true;
		this.MarketplaceScreen.Dirty = true;
	}

	protected virtual void OnToggleTab(int tabIndex) {
		// An index with no matching radio is ignored.
		if (tabIndex < 0 || tabIndex >= this.MarketTabRadiosTable.Children.Count) {
			return;
		}

		var radio = this.MarketTabRadiosTable.Children[tabIndex].GetComponent<MarketTabRadio>();
		Gui.AssertNotNull(radio);

		// Choosing the active tab again forces its radio back on, so the active tab stays checked.
		if (this.CurrentTabIndex == tabIndex) {
			radio.Toggle.State = true;
			return;
		}

		// Every other radio is turned off so that only one tab reads as selected.
		for (var i = 0; i < this.MarketTabRadiosTable.Children.Count; i++) {
			var otherRadio = this.MarketTabRadiosTable.Children[i].GetComponent<MarketTabRadio>();
			if (otherRadio != null && otherRadio != radio) {
				otherRadio.Toggle.State = false;
			}
		}

		this.OnTabChanged(tabIndex);
	}

	protected virtual void OnTabChanged(int tabIndex) {
		this.CurrentTabIndex = tabIndex;
		// Marking dirty lets the next Refresh rebuild the table and bottom group for the new
		// section.
		this.Dirty = true;
	}
	#endregion

	#region Implementation
	/// <summary>
	/// Subclass hooks: build the section list, fill the item table, bind one table row to a
	/// tradable, and update the trade buttons.
	/// </summary>
	protected abstract void BuildGuiTradableSections();

	protected abstract void RefreshTradableItemsTable();

	protected abstract void BindTradableItem(AgeTransform tableItem, IGuiTradable guiTradable, int index);

	protected abstract void RefreshTradeButtons();

	private void RefreshMarketTabRadios() {
		// Keeps one radio per section: reserve children from the prefab, bind each to its section,
		// then lay them out.
		this.MarketTabRadiosTable.ReserveChildren(this.availableGuiTradableSections.Count, this.MarketTabRadioPrefab, "MarketTabRadio");
		this.MarketTabRadiosTable.RefreshChildrenIList<IGuiTradableSection>(this.availableGuiTradableSections, this.RefreshMarketTabRadio);
		this.MarketTabRadiosTable.ArrangeChildren(false);

		this.MarketTabRadiosGroup.Load();
		// The current tab is kept if its section is valid for the player empire; otherwise the
		// first valid section is taken. Tab 0 is used if none is valid or the index is out of
		// range. E.g. with tabs 0 to 2, where the current tab 1 and tab 0 are invalid and tab 2 is
		// valid, the panel moves to tab 2.
		var tabIndex = 0;
		if (this.CurrentTabIndex >= 0 && this.CurrentTabIndex < this.availableGuiTradableSections.Count) {
			var errors = new System.Collections.Generic.List<FailureInfo>();
			if (this.availableGuiTradableSections[this.CurrentTabIndex].IsValid(Gui.PlayerEmpire, errors)) {
				tabIndex = this.CurrentTabIndex;
			} else {
				for (int i = 0, count = this.availableGuiTradableSections.Count; i < count; i++) {
					if (this.availableGuiTradableSections[i].IsValid(Gui.PlayerEmpire, errors)) {
						tabIndex = i;
						break;
					}
				}
			}
		}

		if (this.CurrentTabIndex != tabIndex) {
			// Switching goes through OnToggleTab so the other radios are unchecked and the panel
			// is marked dirty.
			this.OnToggleTab(tabIndex);
		}
		this.MarketTabRadiosGroup.CurrentSelection = this.CurrentTabIndex;
	}

	private void RefreshMarketTabRadio(AgeTransform tableItem, IGuiTradableSection guiTradableSection, int index) {
		var marketTabRadio = tableItem.GetComponent<MarketTabRadio>();
		if (marketTabRadio != null) {
			marketTabRadio.Bind(this.gameObject, guiTradableSection);
		}
	}

	private void OnChangeQuantityCb(UnityEngine.GameObject obj) {
		// Typing only updates the tint and tooltip; the value is committed on focus loss or at the
		// next bottom group refresh.
		this.CheckQuantityValidity();
	}

	private void OnQuantityFocusGainCb(UnityEngine.GameObject obj) {
		this.QuantityTextField.Label.Alignement = AgeTextAnchor.CENTER_LEFT;
		// Entering the field clears it for new input and disables plus and minus while editing.
		this.QuantityTextField.ReplaceInputText(string.Empty);
		this.QuantityMinusButton.Enable = false;
		this.QuantityPlusButton.Enable = false;
	}

	private void OnQuantityFocusLostCb(UnityEngine.GameObject obj) {
		this.QuantityTextField.Label.Alignement = AgeTextAnchor.CENTER_RIGHT;
		// Without a selected item there is no stock to check against, so nothing is committed.
		if (this.SelectedGuiTradable == null) {
			return;
		}
		this.ChangeQuantityIfValid();
		this.Dirty = true;
	}

	private void OnValidateQuantityCb(UnityEngine.GameObject obj) {
		// Validating only removes focus from the field; it does not parse the text itself.
		AgeManager.Instance.FocusedControl = null;
	}

	private void ChangeQuantityIfValid() {
		// Clamping first rewrites out-of-range or unparseable text, so the validity check runs on
		// the corrected text.
		this.ClampEnteredQuantity();
		if (this.CheckQuantityValidity()) {
			int value;
			// The text is read as an int; a failed parse leaves value at 0.
			int.TryParse(this.QuantityTextField.Label.Text, out value);
			this.SelectedTradableQuantity = value;
		} else {
			// Invalid text is replaced with the last committed quantity.
			this.QuantityTextField.ReplaceInputText(UnityEngine.Mathf.Floor(this.SelectedTradableQuantity).ToString());
		}
	}

	private void ClampEnteredQuantity() {
		float value;
		// Unparseable text reverts to the current quantity, text below the minimum becomes the
		// minimum, and text above stock becomes the stock. With stock 40, an entry of 75 becomes
		// "40"; text within range is left untouched.
		var isParsed = float.TryParse(this.QuantityTextField.Label.Text, out value);
		if (isParsed == false) {
			this.QuantityTextField.ReplaceInputText(UnityEngine.Mathf.Floor(this.SelectedTradableQuantity).ToString());
		} else if (value < MarketplacePanel.TradableQuantityMinimum) {
			this.QuantityTextField.ReplaceInputText(MarketplacePanel.TradableQuantityMinimum.ToString());
		} else if (value > this.SelectedGuiTradable.Quantity) {
			this.QuantityTextField.ReplaceInputText(this.SelectedGuiTradable.Quantity.ToString());
		}
	}

	private bool CheckQuantityValidity() {
		if (this.SelectedGuiTradable == null) {
			return false;
		}
		float value;
		var isParsed = float.TryParse(this.QuantityTextField.Label.Text, out value);
		// The label is tinted red first and restored only when every check passes.
		this.QuantityTextField.Label.TintColor = UnityEngine.Color.red;
		// The checks run in order: empty text, unparseable text, below the minimum, above stock.
		// The first failure sets the tooltip key and returns false.
		if (this.QuantityTextField.Label.Text.Trim().Length == 0) {
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
			return false;
		}
		if (isParsed == false) {
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityContainsInvalidChars";
			return false;
		}
		if (value < MarketplacePanel.TradableQuantityMinimum) {
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
			return false;
		}
		if (value > this.SelectedGuiTradable.Quantity) {
			this.QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanStock";
			return false;
		}
		this.QuantityTextField.Label.TintColor = this.defaultQuantityLabelTintColor;
		this.QuantityTextField.AgeTransform.AgeTooltip.Content = null;
		return true;
	}

	private void OnQuantityMinusCb(UnityEngine.GameObject obj) {
		Gui.AssertNotNull(this.SelectedGuiTradable);
		// The step is computed from the item's stock and negated. A step that would drop below the
		// minimum is shortened to land on it: minimum 1, current 3 and step 5 give -2 and a result
		// of 1.
		var quantity = -MarketplacePanel.GetQuantityToAddFromClick(this.SelectedGuiTradable.Quantity);
		if (this.SelectedTradableQuantity + quantity < MarketplacePanel.TradableQuantityMinimum) {
			quantity = MarketplacePanel.TradableQuantityMinimum - this.SelectedTradableQuantity;
		}
		Gui.PlaySound(3153801772);
		this.SelectedTradableQuantity += quantity;
		this.RefreshBottomGroup();
	}

	private void OnQuantityPlusCb(UnityEngine.GameObject obj) {
		Gui.AssertNotNull(this.SelectedGuiTradable);
		// A step that would pass the stock is shortened to reach it exactly: stock 10, current 8
		// and step 5 give +2 and a result of 10.
		var quantity = MarketplacePanel.GetQuantityToAddFromClick(this.SelectedGuiTradable.Quantity);
		if (this.SelectedTradableQuantity + quantity > this.SelectedGuiTradable.Quantity) {
			quantity = this.SelectedGuiTradable.Quantity - this.SelectedTradableQuantity;
		}
		Gui.PlaySound(2127285419);
		this.SelectedTradableQuantity += quantity;
		this.RefreshBottomGroup();
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e) {
		// Any treasury resource change marks the panel dirty so the next Refresh rebuilds it.
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, System.EventArgs e) {
		// The end of each resource collection pass also marks the panel dirty.
		this.Dirty = true;
	}
	#endregion
}
