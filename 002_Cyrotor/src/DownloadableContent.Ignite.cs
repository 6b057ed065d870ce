/// <summary>
/// The part of DownloadableContent that meets the downloadable content service.
/// </summary>
public abstract partial class DownloadableContent
{
	/// <summary>
	/// Called by the downloadable content service once it holds the content; a content overrides it
	/// to register what it brings with the service (ship custom skins...).
	/// </summary>
	public virtual void Ignite(IDownloadableContentService downloadableContentService)
	{
	}
}
