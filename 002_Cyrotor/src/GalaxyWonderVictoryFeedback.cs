/*
 * Colors every CircleRenderer under this object with a value that encodes a GPU color slot; Init
 * registers a white slot and Release frees it once.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GalaxyWonderVictoryFeedback : Cyrotor.Unity.Framework.Behaviour
{
	private WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
	private IGPUColorEvolutionService colorEvolutionService = null;
	private int colorSlotIndex = -1;
	public void Init()
	{
		this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
		colorSlotIndex = this.colorEvolutionService.RegisterColorSlot(new Color(1f, 1f, 1f, 1f));
          
		const byte Lowest = 0x000000ff;
		const uint second = Lowest << 8;
		// The slot index is split into its low byte in red and its next byte in green; e.g. index
		// 300 gives red 44 and green 1, with blue and alpha at 255.
		Color32 colorFb = new Color32((byte)(colorSlotIndex & Lowest), (byte)((colorSlotIndex & second) >> 8), 255, 255);
		CircleRenderer[] renderers = this.transform.GetComponentsInChildren<CircleRenderer>(true);
		int rendererCount = renderers == null ? 0 : renderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			renderers[i].Color = colorFb;
		}

	}
	public void Release()
	{
		if (this.colorEvolutionService != null && colorSlotIndex >= 0)
		{
			this.colorEvolutionService.FreeColorSlot(colorSlotIndex);
			colorSlotIndex = -1;
		}
	}
}
