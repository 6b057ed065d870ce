/*
 * Declares entry 11, which passes the Addon type and isUnique false to the base and sets only a
 * release time, adding no restrictions and no Ignite override.
 */
using System;
using Cyrotor;

[DownloadableContentData]
public class DownloadableContent11 : DownloadableContent
{
	internal const uint SteamAppId = 392110u;

	internal static readonly StaticString ReadOnlyName = new StaticString("Update6");

	public override string Description => "Endless Day Update";

	public DownloadableContent11()
		: base(11u, ReadOnlyName, 392110u, DownloadableContentType.Addon, isUnique: false, DownloadableContentSharing.SharedByServer)
	{
		base.ReleaseDate = new DateTime(2018, 1, 18, 18, 0, 0);
	}
}
