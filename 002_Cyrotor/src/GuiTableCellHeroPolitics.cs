/*
 * Shows the GuiPolitics value read through the bound property as an icon and label, both tinted in
 * its color. The tooltip targets the politics object. Unbind drops the reference and releases
 * tooltip data.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiTableCellHeroPolitics : GuiTableCellIconText
{
	public GuiTableCellHeroPolitics()
	{
	}

	/// <summary>
	/// Always 1; assignments are ignored.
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
			// The property value itself is the displayed object; anything that is not a
			// GuiPolitics leaves the widgets untouched.
			this.guiHeroPolitics = (this.property.GetValue(data, null) as GuiPolitics);
			if (this.guiHeroPolitics != null)
			{
				this.Icon.Image = this.guiHeroPolitics.GetImage(Gui.ImageSize.Small);
				this.Icon.TintColor = this.guiHeroPolitics.Color;
				this.Label.Text = this.guiHeroPolitics.BaseTitle;
				this.Label.TintColor = this.guiHeroPolitics.Color;
				this.Tooltip.Class = this.guiHeroPolitics.TooltipClass;
				this.Tooltip.Content = (string)this.guiHeroPolitics.Name;
				this.Tooltip.Target = this.guiHeroPolitics;
			}
		}
	}

	public override void Unbind()
	{
		this.guiHeroPolitics = null;
		this.Tooltip.ReleaseData();
		base.Unbind();
	}

	public override void SetComparable(object data)
	{
		GuiPolitics guiPolitics = this.property.GetValue(data, null) as GuiPolitics;

		if (guiPolitics != null)
		{
			// Sorting uses Title while the label shows BaseTitle; a non-politics value keeps the
			// previous Comparable.
			this.Comparable = guiPolitics.Title;
		}
	}

	private GuiPolitics guiHeroPolitics;
}
