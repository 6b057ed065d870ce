/*
 * Owns a LodServiceImplementation for the component's lifetime. The service is created once, on
 * Start or on an earlier LoadIFN call, is polled each Update so quality changes reach it, and is
 * unloaded in OnDestroy.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;




public class LodServiceManagerComponent : Cyrotor.Unity.Graphics.HxFxBehaviour
{
	private LodServiceImplementation lodServiceImplementation;
	[SerializeField]
	private LodRangeDataPreset[] lodRangeDataPresets = new LodRangeDataPreset[0];
	/// <summary>
	/// Uses the inherited loaded flag, so repeated calls create only one service.
	/// </summary>
	public void LoadIFN()
	{
		if (!this.loaded)
		{
			this.Load();
		}
	}
	protected void Start()
	{
		this.LoadIFN();
	}
	protected void Update()
	{
		if (this.lodServiceImplementation != null)
		{
			this.lodServiceImplementation.Update();
		}
	}
	protected void OnDestroy()
	{
		this.Unload();
	}
	private void Load()
	{
		this.lodServiceImplementation = new LodServiceImplementation(this.lodRangeDataPresets);
		this.loaded = true;
	}
	private void Unload()
	{
		if (this.lodServiceImplementation != null)
		{
			this.lodServiceImplementation.Unload();
			this.lodServiceImplementation = null;
		}
		this.loaded = false;
	}
}
