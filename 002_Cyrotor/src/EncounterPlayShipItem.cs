/*
 * Ship icon shown on a 3D ship card, bound to one requested ship's data and to the GUI view of the
 * other empire. Show attaches it to a card and refreshes it. The refresh derives the hull size,
 * icons, tint, quad size, disabled state and tooltip from a GuiBattleShip built from that data.
 * Unbind and Hide detach it, and a refresh without data only logs an error.
 */
using Cyrotor;
using UnityEngine;

public class EncounterPlayShipItem : GuiBehaviour
{
	public IEncounterShipRequestedData ShipData { get; protected set; }

	public StaticString Size { get; set; }

	public EncounterPlayShipCard3D Card { get; set; }

	private GuiEmpire OtherGuiEmpire { get; set; }

	public AgePrimitiveImage Icon;
	public AgePrimitiveImage Glow;

	public virtual void Bind(IEncounterShipRequestedData shipData, Empire otherEmpire)
	{
		this.ShipData = shipData;
		this.OtherGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(otherEmpire);
	}

	public virtual void Unbind()
	{
		this.OtherGuiEmpire = null;
		this.ShipData = null;
		this.Hide();
	}

	public void Show(EncounterPlayShipCard3D card)
	{
		this.Card = card;
		this.AgeTransform.Visible = true;
		this.Refresh();
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
		this.Card = null;
	}

	public virtual void Refresh()
	{
		// If ShipData is null, should not be shown
		if (this.ShipData == null)
		{
			Gui.LogError("No ship data found when trying to refresh ship item " + this.gameObject.name);
			return;
		}

		// Data
		GuiBattleShip battleShip = new GuiBattleShip(this.ShipData, false, true);
		// Size must be set here, before GetQuadSize below; the card also uses it to choose a list.
		this.Size = this.ShipData.ShipDesign.Ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);

		// Icons
		this.Icon.Image = Gui.GetTexture(battleShip.Role, Gui.ImageSize.Medium, null);
		this.Glow.Image = Gui.GetTexture(battleShip.Role, Gui.ImageSize.MediumInverted, null);

		// TintColor
		if (this.Card != null)
		{
			this.AgeTransform.AgeTooltip.Anchor = this.Card.AgeTransform;

			// Captured ships take the other empire's color only when that empire was resolved;
			// otherwise the card color applies.
			if (battleShip.IsCaptured && this.OtherGuiEmpire != null)
			{
				this.Icon.TintColor = this.OtherGuiEmpire.Color;
				this.Glow.TintColor = this.OtherGuiEmpire.Color;
			}
			else
			{
				this.Icon.TintColor = this.Card.Color;
				this.Glow.TintColor = this.Card.Color;
			}
		}
		else
		{
			this.Icon.TintColor = Color.white;
			this.Glow.TintColor = Color.white;
		}

		// Size
		Vector2 quadSize = this.GetQuadSize();
		this.AgeTransform.Width = quadSize.x;
		this.AgeTransform.Height = quadSize.y;

		// Destroyed
		string simpleTooltip = string.Empty;
		// Destroyed takes precedence over captured, and the two fade by 0.25 and 0.5 respectively.
		if (battleShip.IsDestroyed || battleShip.GroupDestroyed)
		{
			this.AgeTransform.FadeOnDisableFactor = 0.25f;
			this.AgeTransform.Enable = false;
			simpleTooltip = "%BattleShipItemStatusDestroyedDescription";
		}
		else if (battleShip.IsCaptured && this.OtherGuiEmpire != null)
		{
			this.AgeTransform.FadeOnDisableFactor = 0.5f;
			this.AgeTransform.Enable = false;
			simpleTooltip = "%BattleShipItemStatusCapturedDescription";
		}
		else
		{
			this.AgeTransform.Enable = true;
		}

		// Tooltip
		if (string.IsNullOrEmpty(simpleTooltip))
		{
			// Ships without a status show a plain tooltip with their name; destroyed or captured
			// ones show the localized status text.
			this.AgeTransform.AgeTooltip.Class = "Ship";
			this.AgeTransform.AgeTooltip.Content = (string)battleShip.Name;
		}
		else
		{
			this.AgeTransform.AgeTooltip.Class = "ShipWithSimple";
			this.AgeTransform.AgeTooltip.Content = Gui.Localize(simpleTooltip);
		}

		this.AgeTransform.AgeTooltip.Target = battleShip;
	}

	public Vector2 GetQuadSize()
	{
		// With no card there is no container to size from, so the size is zero.
		if (this.Card == null)
		{
			return Vector2.zero;
		}

		if (this.Size == Ship.ShipSizeSmall)
			return this.Card.Container.SmallShipQuadSize;
		if (this.Size == Ship.ShipSizeMedium)
			return this.Card.Container.MediumShipQuadSize;
		// Motherships share the large quad size, and any unknown size falls back to the small one.
		if (this.Size == Ship.ShipSizeLarge || this.Size == Ship.ShipSizeMothership)
			return this.Card.Container.LargeShipQuadSize;

		return this.Card.Container.SmallShipQuadSize;
	}
}
