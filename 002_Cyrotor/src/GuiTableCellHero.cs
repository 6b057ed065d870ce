/*
 * Shows a hero's large portrait and title, with a tooltip that targets the hero object, and sorts
 * by the localized title. Bind fills the widgets only when a property is set and the row is a
 * GuiHero. Unbind clears the portrait and the reference and releases tooltip data.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiTableCellHero : GuiTableCell
{
	public GuiTableCellHero()
	{
	}

	public AgePrimitiveImage HeroPortrait;

	public AgePrimitiveLabel HeroTitle;

	/// <summary>
	/// Fixed at 1; the setter discards any value.
	/// </summary>
	public override int SortInversion
	{
		get
		{
			return 1;
		}
		protected set
		{
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		if (this.property != null)
		{
			this.guiHero = (data as GuiHero);
			if (this.guiHero != null)
			{
				this.HeroPortrait.Image = this.guiHero.GetImage(Gui.ImageSize.Large);
				this.HeroTitle.Text = this.guiHero.Title;
				this.Tooltip.Class = this.guiHero.TooltipClass;
				this.Tooltip.Content = (string)this.guiHero.Name;
				this.Tooltip.Target = this.guiHero;
			}
		}
	}

	public override void Unbind()
	{
		this.HeroPortrait.Image = null;
		this.guiHero = null;
		this.Tooltip.ReleaseData();
		base.Unbind();
	}

	public override void SetComparable(object data)
	{
		GuiHero guiHero = data as GuiHero;

		if (guiHero != null)
		{
			// If data is not a GuiHero, Comparable keeps whatever value it had before.
			this.Comparable = Gui.Localize(guiHero.Title);
		}
	}

	private GuiHero guiHero;
}
