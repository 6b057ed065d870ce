/*
 * Wraps a downloadable content entry for display and derives its category and localized type title
 * from its content type name. Its subcategory separates activated from deactivated content only
 * when HandleAccessibility is set; otherwise it is empty.
 */
using System;

public class GuiDLC : GuiWrapper
{
	public GuiDLC(DownloadableContent downloadableContent) : base(downloadableContent.Name)
	{
		this.DownloadableContent = downloadableContent;
	}

	public DownloadableContent DownloadableContent { get; private set; }

	public DownloadableContentType Type
	{
		get
		{
			return this.DownloadableContent.Type;
		}
	}

	public string LocalizedTypeTitle
	{
		get
		{
			// The localization key is built from the enum value's name, so renaming a
			// DownloadableContentType value needs a matching key.
			return Gui.Localize("%DLCType" + this.Type.ToString() + "Title");
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "DLCItem";
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryDLC" + this.Type.ToString();
		}
	}

	public override string SubCategory
	{
		get
		{
			if (!this.HandleAccessibility)
			{
				return string.Empty;
			}
			// This depends on enum order: any value at or above Activated counts as activated.
			bool flag = this.DownloadableContent.Accessibility >= DownloadableContentAccessibility.Activated;
			return "SubCategoryDLC" + (flag ? "Activated" : "Deactivated");
		}
	}

	public bool HandleAccessibility { get; set; }
}
