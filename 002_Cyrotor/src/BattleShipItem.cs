using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// GUI of a battleship used into a list.
/// </summary>
public class BattleShipItem : GuiBehaviour
{
	#region Fields
	/// <summary>
	/// Gets or sets the ship icon.
	/// </summary>
	public AgePrimitiveImage Icon;

	/// <summary>
	/// Gets or sets the role icon.
	/// </summary>
	public AgePrimitiveImage RoleIcon;

	/// <summary>
	/// Gets or sets the Mercenary icon.
	/// </summary>
	public AgePrimitiveImage MercenaryIcon;

	/// <summary>
	/// Gets or sets the title label.
	/// </summary>
	public AgePrimitiveLabel Title;

	/// <summary>
	/// Gets or sets the life gauge in % of full health.
	/// </summary>
	public AgePrimitiveImage LifeGauge;

	/// <summary>
	/// Gets or sets the visibility isDestroyed icon.
	/// </summary>
	public AgeTransform StatusGroup;

	/// <summary>
	/// Gets or sets the isDestroyed icon.
	/// </summary>
	public AgePrimitiveImage StatusIcon;

	/// <summary>
	/// Gets or sets the AgeTooltip.
	/// </summary>
	public AgeTooltip Tooltip;
	
	/// <summary>
	/// Gets or sets the resurrect icon.
	/// </summary>
	public AgePrimitiveImage ResurrectionIcon;
	#endregion

	#region Properties

	/// <summary>
	/// Gets the ShipSetup.
	/// </summary>
	/// <value>The ship setup.</value>
	public EncounterShipSetup ShipSetup { get; private set; }

	/// <summary>
	/// Gets the Gui battleship.
	/// </summary>
	public GuiBattleShip GuiBattleShip { get; private set; }

	/// <summary>
	/// Gets the other gui empire.
	/// </summary>
	/// <value>The other gui empire.</value>
	private GuiEmpire OtherGuiEmpire { get; set; }
	#endregion

	#region Methods

	/// <summary>
	/// Binds the specified ship setup.
	/// </summary>
	/// <param name="guiBattleShip">The ship gui data.</param>
	/// <param name="otherEmpire">The other empire.</param>
	public void Bind(GuiBattleShip guiBattleShip, Empire otherEmpire)
	{
		// An item that is already bound is unbound first.
		if (this.GuiBattleShip != null || this.ShipSetup != null)
		{
			this.Unbind();
		}

		this.GuiBattleShip = guiBattleShip;
		// OtherGuiEmpire may be null. The captured status is then never shown.
		this.OtherGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(otherEmpire);

		this.Refresh();
	}

	/// <summary>
	/// Unbinds this instance.
	/// </summary>
	public void Unbind()
	{
		// Only the tooltip data and the ship are released. OtherGuiEmpire is kept until the next
		// Bind.
		this.Tooltip.ReleaseData();
		this.GuiBattleShip = null;
	}

	/// <summary>
	/// Refreshes this instance.
	/// </summary>
	protected void Refresh()
	{
		// Refresh needs a bound GuiBattleShip.
		this.Title.Text = this.GuiBattleShip.GetFullTitle(this.Title, false);

		this.Icon.Image = this.GuiBattleShip.GetImage(Gui.ImageSize.Small);

		var roleIcon = this.RoleIcon;
		if (!StaticString.IsNullOrEmpty(this.GuiBattleShip.Role))
		{
			roleIcon.Visible = true;
			var role = Gui.GetGuiElement(this.GuiBattleShip.Role);
			roleIcon.Image = Gui.GetTexture(role, Gui.ImageSize.Small);

			var tooltip = roleIcon.AgeTransform.AgeTooltip;
			tooltip.Content = role.Description;
		}
		else
		{
			roleIcon.Visible = false;
		}

		if (this.MercenaryIcon != null)
		{
			this.MercenaryIcon.Visible = this.GuiBattleShip.IsMercenary;
		}
		// Destroyed takes precedence over captured. Destruction of the ship's group also counts as
		// destroyed.
		var isDestroyed = this.GuiBattleShip.IsDestroyed || this.GuiBattleShip.GroupDestroyed;

		string tooltipStr= string.Empty;
		
		if (isDestroyed)
		{
			this.StatusGroup.Visible = true;
			var destroyed = Gui.GetExtendedGuiElement("ShipStatusDestroyed");			
			this.StatusIcon.Image = Gui.GetTexture(destroyed, Gui.ImageSize.Medium);
			this.StatusIcon.TintColor = destroyed.Color;

			tooltipStr = Gui.Localize(destroyed.Description);
		}
		else if (this.GuiBattleShip.IsCaptured && this.OtherGuiEmpire != null)
		{
			this.StatusGroup.Visible = true;
            // If the ship can be captured after the encounter, the capturing empire's emblem and
            // colour are shown. Otherwise it shows the retreated-because-captured status.
            if (this.GuiBattleShip.ShipData.Ship.CanBeCapturedAfterEncounter)
            {
                this.StatusIcon.Image = this.OtherGuiEmpire.GetImageTexture(Gui.ImageSize.Medium, this.GuiBattleShip.Empire);
                this.StatusIcon.TintColor = this.OtherGuiEmpire.Color;
                tooltipStr = Gui.Localize("%BattleShipItemStatusCapturedDescription", this.OtherGuiEmpire.GetLeaderName(Gui.PlayerEmpire, true, true, true, false, "%EmpireYouSimpleTitle"));
            }
			
            else
            {
                var shipStatusRetreatedBecauseCaptured = Gui.GetExtendedGuiElement("ShipStatusRetreatedBecauseCaptured");               
                this.StatusIcon.Image = Gui.GetTexture(shipStatusRetreatedBecauseCaptured, Gui.ImageSize.Medium);
                this.StatusIcon.TintColor = shipStatusRetreatedBecauseCaptured.Color;
                tooltipStr = Gui.Localize(shipStatusRetreatedBecauseCaptured.Description);
            }
        }
		else
		{
			this.StatusGroup.Visible = false;
		}

		// A resurrected ship hides the icon when its group is destroyed.
		this.ResurrectionIcon.AgeTransform.Visible = this.GuiBattleShip.IsResurrected && !this.GuiBattleShip.GroupDestroyed;

		// With no status text, the plain ship tooltip with the ship name is used.
		if (string.IsNullOrEmpty(tooltipStr))
		{
			this.Tooltip.Class = "Ship";
			this.Tooltip.Content = this.GuiBattleShip.Name;
		}
		else
		{
			this.Tooltip.Class = "ShipWithSimple";
			this.Tooltip.Content = tooltipStr;
		}
		this.Tooltip.Target = this.GuiBattleShip;

		// A maximum health of 0 gives a ratio of 0, which avoids the division and hides the gauge.
		// Example: 300 / 400 = 0.75, so PercentTop is 25.
		var shipRatioHealth = this.GuiBattleShip.MaximumHealth != 0f ? this.GuiBattleShip.Health / this.GuiBattleShip.MaximumHealth : 0f;
		this.LifeGauge.AgeTransform.PercentTop = 100f * (1f - shipRatioHealth);
		this.LifeGauge.Visible = shipRatioHealth > 0 && !isDestroyed;
	}
	#endregion
}
