using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// A piece of downloadable content: its number, name and store id, and the restrictions that
/// keep its heroes, factions and skins out of reach until its accessibility has the flags each
/// restriction asks for. It starts with no accessibility: nothing is owned until the
/// downloadable content service grants it.
/// </summary>
public abstract partial class DownloadableContent
{
	protected DownloadableContent(uint number, StaticString name, uint steamAppId, DownloadableContentType type, bool isUnique, DownloadableContentSharing sharing)
	{
		this.Number = number;
		this.Name = name;
		this.SteamAppId = steamAppId;
		this.Type = type;
		this.IsUnique = isUnique;
		this.Sharing = sharing;
		this.Accessibility = DownloadableContentAccessibility.None;
		this.Restrictions = new List<DownloadableContentRestriction>();
	}

	public uint Number { get; private set; }

	public StaticString Name { get; private set; }

	public uint SteamAppId { get; private set; }

	public DownloadableContentType Type { get; private set; }

	public bool IsUnique { get; private set; }

	public DownloadableContentSharing Sharing { get; private set; }

	public DownloadableContentAccessibility Accessibility { get; set; }

	public DateTime ReleaseDate { get; protected set; }

	public List<DownloadableContentRestriction> Restrictions { get; private set; }

	public abstract string Description { get; }

	/// <summary>
	/// The player may switch the content on and off when some restriction depends on its
	/// activation.
	/// </summary>
	public bool IsDynamicActivationEnabled
	{
		get
		{
			return this.Restrictions.Exists(restriction => (restriction.Accessibility & DownloadableContentAccessibility.Activated) != DownloadableContentAccessibility.None);
		}
	}
}
