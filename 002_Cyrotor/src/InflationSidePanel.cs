/*
 * Shows the player empire's dust inflation as a multiplier followed by the inflation symbol, drawn
 * in its element color. Load sets the small icon, showing the panel sets Dirty, and Refresh reads
 * the property again each time.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class InflationSidePanel : SidePanel
{
	public static readonly StaticString ContentLocalization = "%InflationSidePanelTitle";

	public static readonly StaticString InflationGuiElementName = "DustInflation";

	/// <summary>
	/// The formatted inflation value is placed after a literal "x", and the colorized symbol is
	/// appended after it.
	/// </summary>
	public static readonly string InflationFormat = "x{0}{1}";

	public AgePrimitiveLabel ContentLabel;

	public AgePrimitiveImage CategoryIcon;

	private ExtendedGuiElement inflationGuiElement;

	private ExtendedGuiElement GuiElement
	{
		get
		{
			if (this.inflationGuiElement == null)
			{
				// The lookup is cached on first use. If it returns null, it is tried again on the
				// next access.
				this.inflationGuiElement = Gui.GetExtendedGuiElement(InflationSidePanel.InflationGuiElementName);
			}
			return this.inflationGuiElement;
		}
	}

	public override void Load()
	{
		base.Load();
		this.CategoryIcon.Image = Gui.GetTexture(this.GuiElement, Gui.ImageSize.Small, null);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The value is read from whichever empire is the player empire at refresh time, not from a
		// bound empire.
		string arg = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.DustInflation).ToString(2, false, false);
		this.ContentLabel.Text = string.Format(InflationSidePanel.InflationFormat, arg, Gui.ColorizeText(this.GuiElement.SymbolString, this.GuiElement.Color));
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		this.Dirty = true;
	}
}
