/// <summary>
/// How downloadable content is shared: not at all, by the server, or by a client.
/// </summary>
public enum DownloadableContentSharing
{
	None, 
	SharedByServer, 
	SharedByClient
}
