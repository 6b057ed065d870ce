/*
 * Loads the 3D model for a politics GUI element from Unity Resources by its ModelPath. If that
 * fails, it falls back to a fixed placeholder prefab, logging a warning for each load that fails.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using UnityEngine;

public class PoliticsGuiElement : ExtendedGuiElement
{
	/// <summary>
	/// Can still return null when both the model and the placeholder fail to load.
	/// </summary>
	public GameObject LoadModel()
	{
		GameObject gameObject = Resources.Load<GameObject>(this.ModelPath);
		if (gameObject == null)
		{
			Diagnostics.LogWarning("Model failed to load with path: " + this.ModelPath);
			return this.LoadPlaceholderModel();
		}
		return gameObject;
	}

	public GameObject LoadPlaceholderModel()
	{
		GameObject gameObject = Resources.Load<GameObject>(PoliticsGuiElement.placeholderPath);
		if (gameObject == null)
		{
			Diagnostics.LogWarning("Placeholder Model failed to load with path: " + PoliticsGuiElement.placeholderPath);
		}
		return gameObject;
	}

	[XmlElement("ModelPath")]
	public string ModelPath { get; set; }

	[XmlElement("PoliticsAffectingEvents")]
	public string PoliticsAffectingEvents { get; set; }

	private static StaticString placeholderPath = "Prefabs/Gui/AnimatedPortrait/StandardPortraitPresetCollection";
}
