/*
 * Every frame, writes this object's world right and up directions into the _uAxis and _vAxis
 * vectors of every listed material.
 */
using UnityEngine;

public class MainMenuRotator : MonoBehaviour
{
	public void Update()
	{
		for (int i = 0; i < this.Materials.Length; i++)
		{
			this.Materials[i].SetVector("_uAxis", base.transform.right);
			this.Materials[i].SetVector("_vAxis", base.transform.up);
		}
	}

	public Material[] Materials;
}
