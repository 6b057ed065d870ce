/*
 * Shared GUI contract for population items: title, description, full title, image and count.
 */
using Cyrotor;
using UnityEngine;

public interface IGuiPopulationRelated
{
	string Title { get; }

	string Description { get; }

	/// <summary>
	/// Both flags default to true when a caller leaves them out.
	/// </summary>
	string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true);

	Texture2D GetImage(StaticString imageSize);

	int GetCount();
}
