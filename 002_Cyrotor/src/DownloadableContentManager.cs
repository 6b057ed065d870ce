/*
 * Builds the set of downloadable contents while binding services. It reflects over the assembly
 * that declares DownloadableContent, creates every concrete subclass through its parameterless
 * constructor and sorts the results by Number. Each content's accessibility starts from its Steam
 * ownership flags, and the Add and Remove methods can later set or clear flags by content name. To
 * ask whether an element, named by category and id, is restricted, the first content that declares
 * a matching restriction decides, by comparing its accessibility with the flags the restriction
 * requires. Ship custom skins are kept per affinity and handed out only while that check allows
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

/// <summary>
/// The downloadable content service: holds every downloadable content of the game and checks the restrictions they
/// declare against their accessibility. Ownership is Steam's purchase check (Installed and Subscribed, then Activated
/// as the player's preference says): while Steam is not running nothing is owned. The lobby shares contents as the
/// session's data says.
/// </summary>
public class DownloadableContentManager : Manager, IDownloadableContentService, IService
{
	/// <summary>
	/// Flag carried by the FailureInfo built when a restriction is not met.
	/// </summary>
	public const string FailureFlag = "DownloadableContent";

	private readonly List<DownloadableContent> downloadableContents = new List<DownloadableContent>();

	/// <summary>
	/// The indexer overwrites, so the last skin registered for an affinity wins.
	/// </summary>
	private readonly Dictionary<StaticString, StaticString> shipCustomSkinByAffinity = new Dictionary<StaticString, StaticString>();

	private ISteamService steamService;

	public IEnumerable<DownloadableContent> EnumerableDownloadableContents
	{
		get
		{
			return this.downloadableContents;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.SetLastError(0, "Waiting for service dependencies...");
		// The callback sets steamService before the content list is built, and GetOwnership reads
		// it for every content.
		yield return base.BindService<ISteamService>(delegate(ISteamService service)
		{
			this.steamService = service;
		});
		// Every concrete subclass needs a parameterless constructor, or Activator.CreateInstance
		// throws. The Number ordering is also the order in which restriction checks scan the
		// contents.
		this.downloadableContents.AddRange(from type in typeof(DownloadableContent).Assembly.GetTypes()
			where type.IsSubclassOf(typeof(DownloadableContent)) && !type.IsAbstract
			select (DownloadableContent)Activator.CreateInstance(type) into downloadableContent
			orderby downloadableContent.Number
			select downloadableContent);
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			// Accessibility is assigned before Ignite, so a content already has its ownership
			// flags when it is ignited.
			downloadableContent.Accessibility = this.GetOwnership(downloadableContent);
			downloadableContent.Ignite(this);
		}
		// The service is published only after every content has been created and ignited.
		Services.AddService<IDownloadableContentService>(this);
	}

	public DownloadableContentAccessibility AddAccessibility(StaticString name, DownloadableContentAccessibility flags)
	{
		DownloadableContent downloadableContent;
		if (!this.TryGetValue(name, out downloadableContent))
		{
			return DownloadableContentAccessibility.None;
		}
		// Returns the combined value; for example, Subscribed|Installed with Activated added gives
		// all three. An unknown name changes nothing and returns None.
		return downloadableContent.Accessibility |= flags;
	}

	public DownloadableContentAccessibility RemoveAccessibility(StaticString name, DownloadableContentAccessibility flags)
	{
		DownloadableContent downloadableContent;
		if (!this.TryGetValue(name, out downloadableContent))
		{
			return DownloadableContentAccessibility.None;
		}
		// Clears only the given bits. An unknown name returns None, the same value as a known
		// content whose flags are all cleared.
		return downloadableContent.Accessibility &= ~flags;
	}

	public DownloadableContentAccessibility GetAccessibility(StaticString name)
	{
		DownloadableContent downloadableContent;
		return this.TryGetValue(name, out downloadableContent) ? downloadableContent.Accessibility : DownloadableContentAccessibility.None;
	}

	public bool IsInstalledAndSubscribed(StaticString name)
	{
		// Both flags must be present; Activated plays no part here.
		DownloadableContentAccessibility owned = DownloadableContentAccessibility.Installed | DownloadableContentAccessibility.Subscribed;
		return (this.GetAccessibility(name) & owned) == owned;
	}

	public bool IsShared(StaticString name)
	{
		return (this.GetAccessibility(name) & DownloadableContentAccessibility.Shared) == DownloadableContentAccessibility.Shared;
	}

	public bool TryGetValue(StaticString name, out DownloadableContent downloadableContent)
	{
		downloadableContent = this.downloadableContents.Find(content => content.Name == name);
		return downloadableContent != null;
	}

	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result)
	{
		FailureInfo failureInfo;
		string replacement;
		// All three public overloads run the same search and drop the outputs their caller did not
		// ask for.
		return this.TryCheckAgainstRestrictions(category, contentId, out result, out failureInfo, out replacement);
	}

	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out FailureInfo failureInfo)
	{
		string replacement;
		return this.TryCheckAgainstRestrictions(category, contentId, out result, out failureInfo, out replacement);
	}

	public bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out string replacement)
	{
		FailureInfo failureInfo;
		return this.TryCheckAgainstRestrictions(category, contentId, out result, out failureInfo, out replacement);
	}

	/// <summary>
	/// True when a content restricts the element; the result then says whether its accessibility holds every flag that
	/// the restriction asks for, and the replacement names the element used in its place.
	/// </summary>
	private bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out FailureInfo failureInfo, out string replacement)
	{
		foreach (DownloadableContent downloadableContent in this.downloadableContents)
		{
			// Only the first content, in Number order, with a matching restriction decides;
			// restrictions that later contents declare on the same element are never consulted.
			DownloadableContentRestriction restriction = downloadableContent.Restrictions.Find(item => item.Category == category && item.ContentId == contentId);
			if (restriction != null)
			{
				// Every flag the restriction asks for must be held; for example, requiring
				// Installed|Activated against Subscribed|Installed gives false.
				result = (downloadableContent.Accessibility & restriction.Accessibility) == restriction.Accessibility;
				failureInfo = result ? null : new FailureInfo(FailureFlag, downloadableContent.Description);
				replacement = restriction.Replacement;
				return true;
			}
		}
		// An element that no content restricts returns false with result false, so callers must
		// read the return value before the result.
		result = false;
		failureInfo = null;
		replacement = null;
		return false;
	}

	public void RegisterShipCustomSkin(StaticString affinityName, StaticString customSkinName)
	{
		this.shipCustomSkinByAffinity[affinityName] = customSkinName;
	}

	/// <summary>
	/// The skin registered for the affinity while its restriction is met; null otherwise.
	/// </summary>
	public StaticString GetValidShipCustomSkin(StaticString affinityName)
	{
		StaticString customSkinName;
		bool allowed;
		if (affinityName == null || !this.shipCustomSkinByAffinity.TryGetValue(affinityName, out customSkinName))
		{
			return null;
		}
		// A skin with no restriction at all is allowed, and a restricted one only when its check
		// passes; a null affinity or one with no registered skin gives null.
		return (!this.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.ShipCustomSkin, customSkinName, out allowed) || allowed) ? customSkinName : null;
	}

	public IEnumerator<DownloadableContent> GetEnumerator()
	{
		return this.downloadableContents.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	/// <summary>
	/// Steam's purchase check; an owned content is activated unless the player switched it off (DLCModalWindow).
	/// </summary>
	private DownloadableContentAccessibility GetOwnership(DownloadableContent downloadableContent)
	{
		// While Steam is not running, steamApps stays null and every content ends up with None.
		SteamApps steamApps = this.steamService.IsSteamRunning ? this.steamService.SteamApps : null;
		// A content that is not subscribed gets None, whatever its install state.
		if (steamApps == null || !steamApps.BIsSubscribedApp(downloadableContent.SteamAppId))
		{
			return DownloadableContentAccessibility.None;
		}
		// A subscribed content that is not installed keeps Subscribed alone; Activated is
		// considered only for installed contents.
		DownloadableContentAccessibility accessibility = DownloadableContentAccessibility.Subscribed;
		if (steamApps.BIsDlcInstalled(downloadableContent.SteamAppId))
		{
			accessibility |= DownloadableContentAccessibility.Installed;
			// The preference key is built from Number, for example Number 3 gives
			// "Preferences/DownloadableContents/DownloadableContent3/Activated", and a missing
			// value defaults to true, so the content counts as activated.
			string path = string.Format("Preferences/DownloadableContents/DownloadableContent{0}/Activated", downloadableContent.Number);
			if (Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(path, true))
			{
				accessibility |= DownloadableContentAccessibility.Activated;
			}
		}
		return accessibility;
	}
}
