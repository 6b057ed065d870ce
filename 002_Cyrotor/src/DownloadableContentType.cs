/// <summary>
/// Downloadable content types numbered from zero; Undefined is -1, so the default value is
/// Exclusive.
/// </summary>
public enum DownloadableContentType
{
	Exclusive = 0, 
	Personal = 1, 
	Addon = 2, 
	Undefined = -1
}
