/*
 * Holds its own copy of a material made at construction, or none when given null. Unload destroys
 * that copy and clears the reference, so MaterialCopy returns null afterwards.
 */
using System;
using UnityEngine;

public class MaterialInformationForAutoUpdate
{
	#region Private variables
	#endregion

	#region Constructors / Destructors
	public MaterialInformationForAutoUpdate(Material material)
	{
		if (material != null)
		{
			this.materialCopy = new Material(material);
		}
	}

	Material materialCopy;
	#endregion

	#region Properties
	public Material MaterialCopy
	{
		get
		{
			return materialCopy;
		}
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Safe to call more than once: the null check skips destruction after the first call.
	/// </summary>
	public void Unload()
	{
		if (materialCopy != null)
		{
			UnityEngine.Object.DestroyImmediate(materialCopy, true);
		}
		materialCopy = null;
	}

	public void AddToIgnoreList(string propertyName)
	{
		// Converts the name to Unity's shader property id and forwards to the id overload.
		AddToIgnoreList(Shader.PropertyToID(propertyName));
	}

	public void AddToIgnoreList(int propertyId)
	{
	}

	public bool UpdateFromINReturnIfSomethingChanged(Material materialRef)
	{
		bool somethingChanged = false;


		return somethingChanged;
	}
	#endregion
}
