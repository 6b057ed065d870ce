/*
 * Shows a hero property, read through the bound property, as an icon with its title, and puts its
 * description in a tooltip with an empty class. Rows sort by title. Unbind drops the reference and
 * releases tooltip data.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiTableCellHeroProperty : GuiTableCellIconText
{
	public GuiTableCellHeroProperty()
	{
	}

	/// <summary>
	/// Always 1; the setter ignores writes.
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
			this.guiHeroProperty = (this.property.GetValue(data, null) as GuiHeroProperty);
			if (this.guiHeroProperty != null)
			{
				this.Icon.Image = this.guiHeroProperty.GetImage(Gui.ImageSize.Small);
				this.Label.Text = this.guiHeroProperty.Title;
				this.Tooltip.Class = string.Empty;
				this.Tooltip.Content = this.guiHeroProperty.Description;
			}
		}
	}

	public override void Unbind()
	{
		this.guiHeroProperty = null;
		this.Tooltip.ReleaseData();
		base.Unbind();
	}

	public override void SetComparable(object data)
	{
		GuiHeroProperty guiHeroProperty = this.property.GetValue(data, null) as GuiHeroProperty;

		if (guiHeroProperty != null)
		{
			// A value that is not a GuiHeroProperty leaves Comparable unchanged.
			this.Comparable = guiHeroProperty.Title;
		}
	}

	private GuiHeroProperty guiHeroProperty;
}
