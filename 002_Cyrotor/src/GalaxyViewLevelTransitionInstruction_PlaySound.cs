/*
 * Plays the serialized audio material as a 2D event when the instruction begins. It does nothing
 * if there is no material or no audio service. In either case the instruction is marked running
 * and finishes on the next frame.
 */
using UnityEngine;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;

public class GalaxyViewLevelTransitionInstruction_PlaySound : GalaxyViewLevelTransitionInstruction
{
    #region Serialize Members

    [SerializeField]
    private AudioMaterial audioMaterial;

    #endregion

    #region Cyrotor Public Methods
    
    protected override void BeginInstruction()
    {
        // Play the associated sound
        if (this.audioMaterial != null)
        {
            IAudioService audioService = Services.GetService<IAudioService>();
            if (audioService != null)
            {
                audioService.Post2DEvent(this.audioMaterial);
            }
        }

        base.BeginInstruction();
    }

    #endregion
}
