/*
 * Holds materials and keyword lists to enable or disable, set in the inspector. On Start it only
 * logs a deprecation warning.
 */
using UnityEngine;

using Cyrotor.Unity.Graphics;

public class MaterialKeywords : MonoBehaviour
{
	public Material[] Materials;

	public string[] EnableKeywords;

	public string[] DisableKeywords;

	#region MONO BEHAVIOUR

	private void Start()
	{
		Debug.LogWarning("MaterialKeywords is deprecated. Instead use CyrotorMaterialEditor in the corresponding shader", this);
	}

	#endregion
}
