/*
 * Adds the configured materials to each listed renderer while lip-sync data arrives and removes
 * them on stop, or does the reverse when addMaterial is false. The hasAdded flag makes repeated
 * phoneme events append the materials only once, and makes removal do nothing when nothing was
 * added.
 */
using RogoDigital.Lipsync;
using System;
using UnityEngine;

public class LipSyncEventReceiverAddMaterial : LipSyncEventReceiver
{
    [SerializeField]
    private bool addMaterial = true;

    [SerializeField]
    private Material[] materials;

    [SerializeField]
    private Renderer[] renderers;

    private bool hasAdded;

    public override void OnDataReceived(PhonemeMarker data)
    {
        base.OnDataReceived(data);
        if (this.addMaterial)
        {
            this.AddMaterials();
        }
        else
        {
            this.RemoveMaterials();
        }
    }

    public override void OnDataStopped()
    {
        base.OnDataStopped();
        if (!this.addMaterial)
        {
            this.AddMaterials();
        }
        else
        {
            this.RemoveMaterials();
        }
    }

    private void AddMaterials()
    {
        if (!this.hasAdded)
        {
            this.hasAdded = true;
            for (int i = 0; i < this.renderers.Length; i++)
            {
                var renderer = this.renderers[i];
                var previousMaterialCount = renderer.materials.Length;
                var newMaterials = renderer.materials;
                // Grows a copy of the renderer's materials and fills the tail. For example, 2
                // existing plus 1 configured gives 3, with the new one at index 2; the array must
                // be assigned back to take effect.
                Array.Resize(ref newMaterials, previousMaterialCount + this.materials.Length);
                for (int j = previousMaterialCount; j < newMaterials.Length; j++)
                {
                    newMaterials[j] = this.materials[j - previousMaterialCount];
                }
                renderer.materials = newMaterials;
            }
        }
    }

    private void RemoveMaterials()
    {
        if (this.hasAdded)
        {
            for (int i = 0; i < this.renderers.Length; i++)
            {
                var renderer = this.renderers[i];
                var newMaterials = renderer.materials;
                // Truncates the last materials.Length entries, so the added materials must still
                // be at the end of the array.
                Array.Resize(ref newMaterials, newMaterials.Length - this.materials.Length);
                renderer.materials = newMaterials;
            }

            this.hasAdded = false;
        }
    }
}
