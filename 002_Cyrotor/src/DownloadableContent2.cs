/*
 * Declares entry 2, a unique Personal content shared by the server, whose only restriction is one
 * hero name carrying only the Shared flag; it has no Ignite override, so the base implementation
 * applies.
 */
using System;
using Cyrotor;

[DownloadableContentData]
public class DownloadableContent2 : DownloadableContent
{
	internal const uint SteamAppId = 527500u;

	internal static readonly StaticString ReadOnlyName = new StaticString("EarlyAccessSubscriber");

	public override string Description => "Newsletter Hero Sophons";

	public DownloadableContent2()
		: base(2u, ReadOnlyName, 527500u, DownloadableContentType.Personal, isUnique: true, DownloadableContentSharing.SharedByServer)
	{
		base.ReleaseDate = new DateTime(2016, 9, 1, 18, 0, 2);
		base.Restrictions.Add(new DownloadableContentRestriction(DownloadableContentRestrictionCategory.Hero, "HeroSophons03", DownloadableContentAccessibility.Shared));
	}
}
