/*
 * Common base for scan view windows. It binds a window to its ScanViewWindowGuiElement, found by
 * the window's runtime type name, and on refresh lays out the title and caption groups from that
 * element. It also consumes right-click and exit input to toggle the scan view through the view
 * service. Showing or hiding the window flags it dirty.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;

public abstract class GuiScanViewWindow : GuiWindow, IInputHandler
{
	protected GuiScanViewWindow()
	{
	}

	public Empire InspectedEmpire { get; private set; }

	public ScanViewWindowGuiElement ScanViewGuiElement
	{
		get
		{
			if (this.scanViewGuiElement == null)
			{
				// Looked up by type name, for example "PlanetScanViewWindow" for that subclass. An
				// element that is found is cached, while a missing one is looked up again on each
				// access.
				this.scanViewGuiElement = (Gui.GetGuiElement(base.GetType().ToString()) as ScanViewWindowGuiElement);
			}
			return this.scanViewGuiElement;
		}
	}

	public virtual bool HandleInput(StaticString inputAction)
	{
		// Returns true for these two actions and false otherwise, which lets overrides run their
		// own checks after the base, as PlanetScanViewWindow does.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			IViewService viewService = Services.GetService<IViewService>();
			Gui.AssertNotNull(viewService);
			viewService.OnScanViewToggle();
			return true;
		}
		return false;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.ScanViewGuiElement != null)
		{
			if (this.TitleLabel != null && this.TitleGroup != null)
			{
				this.TitleLabel.Text = this.ScanViewGuiElement.Title;
				// Any tooltip on the title group is cleared before the group is rearranged and
				// centred.
				this.TitleGroup.AgeTooltip.Class = string.Empty;
				this.TitleGroup.AgeTooltip.Content = string.Empty;
				this.TitleGroup.ArrangeChildren(false);
				this.TitleGroup.CenterOnParentHorizontally();
			}
			if (this.CaptionsTable != null && this.ScanViewCaptionGroupPrefab != null)
			{
				if (this.scanViewGuiElement != null && this.scanViewGuiElement.ScanViewCaptionGroupGuiElements != null && this.scanViewGuiElement.ScanViewCaptionGroupGuiElements.Length > 0)
				{
					this.CaptionsTable.Visible = true;
					// Reserves one caption group child per element, fills each through
					// BindCaptionGroup, then arranges the table and centres it vertically. With no
					// elements, the table is hidden instead.
					this.CaptionsTable.ReserveChildren(this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements.Length, this.ScanViewCaptionGroupPrefab, "ScanViewCaptionGroup");
					this.CaptionsTable.RefreshChildrenIList(this.ScanViewGuiElement.ScanViewCaptionGroupGuiElements, new AgeTransform.RefreshTableItem<ScanViewCaptionGroupGuiElement>(this.BindCaptionGroup));
					this.CaptionsTable.ArrangeChildren(false);
					this.CaptionsTable.CenterOnParentVertically();
				}
				else
				{
					this.CaptionsTable.Visible = false;
				}
			}
		}
		else
		{
			// Without an element, the title shows the element reference followed by " (missing
			// GuiElement)" in a highlight colour.
			Gui.LogWarning("Cannot find the ScanViewWindowGuiElement '{0}'", new object[]
			{
				this.ScanViewGuiElement
			});
			if (this.TitleLabel != null)
			{
				this.TitleLabel.Text = Gui.ColorizeText(string.Concat(new object[]
				{
					this.ScanViewGuiElement,
					" (missing GuiElement)"
				}), Gui.ColorFrom255Based(255, 160, 255, 255));
			}
		}
	}

	protected virtual void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.InspectedEmpire = playerEmpire;
	}

	private void BindCaptionGroup(AgeTransform tableItem, ScanViewCaptionGroupGuiElement captionGroupGuiElement, int index)
	{
		// Items without a ScanViewCaptionGroup component are left unbound.
		ScanViewCaptionGroup component = tableItem.GetComponent<ScanViewCaptionGroup>();
		if (component != null)
		{
			component.Bind(captionGroupGuiElement);
		}
	}

	private void OnCloseViewCb(GameObject obj = null)
	{
		IViewService viewService = Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);
		viewService.OnScanViewToggle();
	}

	public Transform ScanViewCaptionGroupPrefab;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform TitleGroup;

	public AgeTransform CaptionsTable;

	private ScanViewWindowGuiElement scanViewGuiElement;
}
