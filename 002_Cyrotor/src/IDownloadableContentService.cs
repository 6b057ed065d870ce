/*
 * Service over downloadable content, enumerable and looked up by StaticString name. Accessibility
 * flags per content name can be read, added and removed, and the add and remove calls return a
 * DownloadableContentAccessibility value. Content IDs can be checked against restrictions per
 * category. Ship custom skins are registered per affinity name, and a valid skin is read back per
 * affinity.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IDownloadableContentService : IService, IEnumerable<DownloadableContent>, IEnumerable
{
	IEnumerable<DownloadableContent> EnumerableDownloadableContents { get; }
	DownloadableContentAccessibility AddAccessibility(StaticString name, DownloadableContentAccessibility flags);
	bool IsInstalledAndSubscribed(StaticString name);
	bool IsShared(StaticString name);
	DownloadableContentAccessibility RemoveAccessibility(StaticString name, DownloadableContentAccessibility flags);
	DownloadableContentAccessibility GetAccessibility(StaticString name);
	/// <summary>
	/// The three overloads share a category, a content ID and an out bool result. The second adds
	/// an out FailureInfo and the third an out replacement string.
	/// </summary>
	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result);
	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out FailureInfo failureInfo);
	bool TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory category, string contentId, out bool result, out string replacement);
	bool TryGetValue(StaticString name, out DownloadableContent downloadableContent);
	void RegisterShipCustomSkin(StaticString affinityName, StaticString customSkinName);
	StaticString GetValidShipCustomSkin(StaticString affinityName);
}
