/// <summary>
/// One element that a downloadable content holds back (a hero, a faction, a skin...): it is
/// allowed when the content's accessibility has all the flags given here; a mapping or a GUI
/// element restriction names the element used in its place otherwise.
/// </summary>
public class DownloadableContentRestriction
{
	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string contentId, DownloadableContentAccessibility accessibility, bool hidden = false)
		: this(category, contentId, null, accessibility, hidden)
	{
	}

	public DownloadableContentRestriction(DownloadableContentRestrictionCategory category, string contentId, string replacement, DownloadableContentAccessibility accessibility, bool hidden = false)
	{
		this.Category = category;
		this.ContentId = contentId;
		this.Replacement = replacement;
		this.Accessibility = accessibility;
		this.Hidden = hidden;
	}

	public DownloadableContentRestrictionCategory Category { get; private set; }

	public string ContentId { get; private set; }

	public string Replacement { get; private set; }

	public DownloadableContentAccessibility Accessibility { get; private set; }

	public bool Hidden { get; private set; }
}
