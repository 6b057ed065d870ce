using UnityEngine;

/// <summary>
/// Shared base for buyable cells. It caches the row as GuiBuyable and points the tooltip at it,
/// anchored to the mouse position.
/// </summary>
public class GuiTableCellBuyable : GuiTableCellText
	{
		protected GuiBuyable guiBuyable;

		public override void Refresh()
		{
			base.Refresh();
			this.guiBuyable = (this.data as GuiBuyable);
			if (this.guiBuyable != null)
			{
				this.Tooltip.Class = this.guiBuyable.TooltipClass;
				this.Tooltip.Content = this.guiBuyable.Name;
				this.Tooltip.Target = this.guiBuyable.TooltipTarget;
				this.Tooltip.Anchor = null;
				this.Tooltip.AnchorMode = AgeTooltipAnchorMode.MousePosition;
			}
		}

		public override void Unbind()
		{
			this.Tooltip.ReleaseData();
			this.guiBuyable = null;
			base.Unbind();
		}
	}
