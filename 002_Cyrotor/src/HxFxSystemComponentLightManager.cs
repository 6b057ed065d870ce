/*
 * Supplies light-source particles from a serialized array to the abstract light manager base.
 * FillLightSourceComputeBufferData copies the array into the buffer the base passes in and returns
 * how many entries it copied. EnsureParticleAreOrdered compares two neighbouring particles by type
 * and by a renderer index taken from their encoded data.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Graphics;

using Diag = Cyrotor.Unity.Graphics.Diagnostics;

public class HxFxSystemComponentLightManager : HxFxSystemComponentAbstractLightManager<HxLightSourceParticle>
{
    [SerializeField]
    // name is important
    // do not modify unless you whant to loose your data after complete recompilation
    HxLightSourceParticle[] lights;

    protected override HxLightSourceParticle DefaultParticleValue()
    {
        HxLightSourceParticle ret = new HxLightSourceParticle();
        return ret;
    }

    protected override void EnsureParticleAreOrdered(HxLightSourceParticle lightParticle, HxLightSourceParticle nextLightParticle)
    {
        // Pairs where both particles have type 0, or exactly one has type 0, return before the
        // renderer index is read.
        if (lightParticle.ParticleType == 0 && nextLightParticle.ParticleType == 0)
        {
            return;
        }
        if (lightParticle.ParticleType == 0 != (nextLightParticle.ParticleType == 0))
        {
            return;
        }
        
        Int32 lightParticleRendererIndex = (Int32) lightParticle.EncodedData;
        Int32 nextLightParticleRendererIndex =  (Int32) nextLightParticle.EncodedData;

        // The renderer index is the 5 bits 4 to 8 of the encoded data. For example, 53 (0b110101)
        // & 496 gives 48, and shifting right by 4 gives 3.
        Int32 shiftCount = 4;
        Int32 MaxRenderersMask = 31 << shiftCount;

        Int32 lightParticleRendererIndexMaskeds     = (lightParticleRendererIndex & MaxRenderersMask) >> shiftCount;
        Int32 nextLightParticleRendererIndexMaskeds = (nextLightParticleRendererIndex & MaxRenderersMask) >> shiftCount;

        if (lightParticleRendererIndexMaskeds != nextLightParticleRendererIndexMaskeds)
        {
            return;
        }
    }

    protected override int FillLightSourceComputeBufferData(HxLightSourceParticle[] lightSourceComputeBufferData)
    {
        // A null array gives 0 lights. The target array must hold at least lights.Length entries.
        int nbLights = lights != null ? lights.Length : 0;
        for (int i = 0; i < nbLights; ++i)
        {
            lightSourceComputeBufferData[i] = lights[i];
        }

        return nbLights;
    }
}
