using UnityEngine;

public class GuiTableCellBuyableName : GuiTableCellBuyable
	{
		public AgePrimitiveImage Portrait;

		public AgePrimitiveImage Icon;

		public AgeTransform InspectButton;

		public override void Refresh()
		{
			base.Refresh();
			if (this.property != null && this.guiBuyable != null)
			{
				this.Portrait.Image = this.guiBuyable.GetImage(Gui.ImageSize.Large);
				if (this.guiBuyable.ShowSmallIcon)
				{
					this.Icon.Visible = true;
					this.Icon.Image = this.guiBuyable.GetImage(Gui.ImageSize.Small);
					this.Icon.TintColor = this.guiBuyable.Color;
					// The label starts after the small icon when it is shown, otherwise after the
					// portrait, so the text does not overlap either image.
					this.Label.AgeTransform.PixelMarginLeft = this.Icon.AgeTransform.X + this.Icon.AgeTransform.Width + this.Icon.AgeTransform.PixelMarginRight;
				}
				else
				{
					this.Icon.Visible = false;
					this.Icon.Image = null;
					this.Label.AgeTransform.PixelMarginLeft = this.Portrait.AgeTransform.X + this.Portrait.AgeTransform.Width + this.Portrait.AgeTransform.PixelMarginRight;
				}
				this.InspectButton.Visible = this.guiBuyable.ShowInspectButton;
				if (this.InspectButton.Visible)
				{
					// Reserves the inspect button's width plus both of its margins. When the
					// button is hidden, only its left margin is kept.
					this.Label.AgeTransform.PixelMarginRight = this.InspectButton.PixelMarginRight + this.InspectButton.PixelMarginLeft + this.InspectButton.Width;
				}
				else
				{
					this.Label.AgeTransform.PixelMarginRight = this.InspectButton.PixelMarginLeft;
				}
				this.Label.Text = this.guiBuyable.Title;
			}
		}

		public override void Unbind()
		{
			this.Portrait.Image = null;
			this.Icon.Image = null;
			this.Label.Text = string.Empty;
			base.Unbind();
		}

		/// <summary>
		/// Sorts by title. This uses the argument because it runs inside Bind.
		/// </summary>
		public override void SetComparable(object data)
		{
			GuiBuyable guiBuyable = data as GuiBuyable;
			if (guiBuyable != null)
			{
				this.Comparable = guiBuyable.Title;
			}
		}

		/// <summary>
		/// Opens an inspection window only for ship or hero buyables, and only when that window is
		/// neither visible nor showing. Other buyable kinds do nothing.
		/// </summary>
		private void OnInspectCb(GameObject obj = null)
		{
			if (this.guiBuyable is GuiBuyableShip)
			{
				GuiBuyableShip guiBuyableShip = (GuiBuyableShip)this.guiBuyable;
				ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>(true);
				if (!window.Visible && !window.Showing)
				{
					window.Bind(guiBuyableShip.GuiShip, new GuiShipDesign(guiBuyableShip.GuiShip.Ship), false);
					Gui.GuiService.ShowWindow(window, false);
				}
			}
			else if (this.guiBuyable is GuiBuyableHero)
			{
				GuiBuyableHero guiBuyableHero = (GuiBuyableHero)this.guiBuyable;
				HeroInspectionModalWindow heroInspectionWindow = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
				if (!heroInspectionWindow.Visible && !heroInspectionWindow.Showing)
				{
					heroInspectionWindow.Bind(guiBuyableHero.GuiHero.Hero);
					Gui.GuiService.ShowWindow(heroInspectionWindow, false);
				}
			}
		}
	}
