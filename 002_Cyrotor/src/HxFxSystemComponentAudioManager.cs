/*
 * Keeps one audio entity for each distinct sound-source particle of the fx system, keyed by the
 * particle's UniqueId. GetAssetIndex gives each HxFxAudioResource a stable slot, and a particle's
 * SoundTypeIndex is read as an index into that slot list. On each PreEvolve the sorted particles
 * are merged against particuleUniqueIds. New ids get a registered entity and the start event,
 * known ids get position and Doppler updates, and ids no longer present get the stop event and are
 * unregistered. Load must run first because it creates the lists and dictionaries, and Unload
 * stops every remaining entity.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using U = UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;

public class HxFxSystemComponentAudioManager : HxFxSystemComponentAbstractSoundManager<HxSoundSourceParticle>, IHxFxSystemAssetContentManager
{
    /// <summary>
    /// Remembers each live entity's id and resource so the stop event can still be chosen after the
    /// particle is gone. The list follows the sorted particle order.
    /// </summary>
    private struct ParticuleInfo
    {
        public int  SoundTypeIndex;
        public uint UniqueId;

        public ParticuleInfo(uint uniqueId, int soundTypeIndex)
        {
            UniqueId        = uniqueId;
            SoundTypeIndex  = soundTypeIndex;
        }
    }

    /// <summary>
    /// Used both to register entities and to pick the audio receiver for Doppler and listener info.
    /// </summary>
    [U.SerializeField]
    private Listeners listenerFlags  = Listeners.Battle;

    [U.SerializeField]
    private bool showGizmo = true;

    [U.SerializeField]
    private float gizmoScale = 0.1f;

    /// <summary>
    /// Slot 0 holds null (added in Load), so real resources start at slot 1; the dictionary maps
    /// each resource back to its slot.
    /// </summary>
    private List<HxFxAudioResource>                         hxFxSoundResources = null;
    private Dictionary<HxFxAudioResource, int>              hxFxSoundResourceToResourceIndex = null;

    private List<ParticuleInfo>                             particuleUniqueIds = null;
    /// <summary>
    /// An entry is added when an entity is registered for a UniqueId and removed when that entity
    /// is unregistered.
    /// </summary>
    private Dictionary<uint, AudioEntityGUID>               audioEntityGuidsByParticuleIndex = null;

    private IAudioService                                   audioService = null;
    private IAudioManagmentService                          audioManagmentService = null; 

    /// <summary>
    /// Makes only the first duplicate-id report an error; later ones are warnings.
    /// </summary>
    private bool                                            alreadyOneErrorOfDuplicateUniqueIdReported = false;

    public System.Type GetAssetType()
    {
        return typeof(HxFxAudioResource);
    }

    /// <summary>
    /// Returns 0 for null. The first call for a resource appends it and returns its new slot, e.g.
    /// 1 for the first resource after Load; later calls return the same slot.
    /// </summary>
    public int GetAssetIndex(U.Object asset, int layerIndex)
    {
        if (asset == null)
        {
            return 0;
        }

        HxFxAudioResource hxFxSoundResource = asset as HxFxAudioResource;
        int assetIndex;
        if(!hxFxSoundResourceToResourceIndex.TryGetValue(hxFxSoundResource, out assetIndex))
        {
            assetIndex = this.hxFxSoundResources.Count;

            this.hxFxSoundResources.Add(hxFxSoundResource);
            hxFxSoundResourceToResourceIndex[hxFxSoundResource] = assetIndex;
        }

        return assetIndex;
    }

    /// <summary>
    /// Lookup by name is not supported here and always gives 0, the null slot.
    /// </summary>
    public int GetAssetIndex(string assetName, int layerIndex)
    {
        return 0;
    }

    public override string GetAssetLayerName(int layerIndex)
    {
        if (layerIndex != 0)
        {
            return "invalid!";
        }

        return "Default";
    }

    public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
    {
        base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);

        // Warns on each frame in which the source count equals MaxSoundSource.
        if(SoundSourceCount == MaxSoundSource)
        {
            Cyrotor.Diagnostics.LogWarning("Too much sound source!");
        }

        // If either service is missing, both are fetched again and this frame's updates are
        // skipped; existing entities keep their last state until a later frame.
        if (audioService == null || audioManagmentService == null)
        {
            audioService            = Services.GetService<IAudioService>();
            audioManagmentService   = Services.GetService<IAudioManagmentService>();
            return;
        }

        var cachedAudioReceiver = audioManagmentService.GetAudioReceiver(listenerFlags);
        int currentParticleIndex = 0;
        // previousParticle starts with UniqueId 0, so a first sorted particle whose UniqueId is 0
        // counts as a duplicate and gets no entity.
        HxSoundSourceParticle previousParticle = new HxSoundSourceParticle();
        previousParticle.UniqueId = 0;

        for(int soundSourceParticleIndex = 0; soundSourceParticleIndex < SoundSourceCount; ++ soundSourceParticleIndex)
        {
            var particle = GetSortedParticle(soundSourceParticleIndex);
            // Particles with equal ids are expected next to each other in the sorted order. Only
            // the first of a run is used; a later one with another sound type is reported, not
            // played.
            if (previousParticle.UniqueId == particle.UniqueId)
            {
                if(previousParticle.SoundTypeIndex != particle.SoundTypeIndex)
                {
                    var evolverIndex1 = previousParticle.EvolverMaterialIndex;
                    var evolverIndex2 = particle.EvolverMaterialIndex;

                    var isAccessibilityEnabled = true;
                    // Reports happen only when Application.Version.Accessibility is at most
                    // Protected. The flag is set even when no buffer initializer is found, so
                    // later reports are warnings.
                    isAccessibilityEnabled = Application.Version.Accessibility <= Cyrotor.Accessibility.Protected;

                    if (isAccessibilityEnabled)
                    {
                        HxFxParameterBufferInitializerBase hxFxParameterBufferInitializer = hxFxSystemManager.GetHxFxSystemComponent<HxFxParameterBufferInitializerBase>();
                        if (hxFxParameterBufferInitializer != null)
                        {
                            var evolverMaterial1        = hxFxParameterBufferInitializer.GetEvolverMaterialFromIndex(evolverIndex1);
                            var evolverMaterial2        = hxFxParameterBufferInitializer.GetEvolverMaterialFromIndex(evolverIndex2);

                            var evolveMaterial1Name     = evolverMaterial1 != null ? evolverMaterial1.name : "null";
                            var evolveMaterial2Name     = evolverMaterial2 != null ? evolverMaterial2.name : "null";
                            var errorMessageFormat      = $"In [{this.GetType()}] Two audio sources share the same UniqueId [{particle.UniqueId}]. the Audio source are [{evolveMaterial1Name}] and [{evolveMaterial2Name}] (the first one has been selected). It is caused by bad usage of Fx.";

                            if (!alreadyOneErrorOfDuplicateUniqueIdReported)
                            {
                                Cyrotor.Unity.Graphics.Diagnostics.LogError(errorMessageFormat);
                            }
                            else
                            {
                                Cyrotor.Unity.Graphics.Diagnostics.LogWarning(errorMessageFormat);
                            }
                        }

                        alreadyOneErrorOfDuplicateUniqueIdReported = true;
                    }
                }

                continue;
            }

            // SoundTypeIndex must be a slot handed out by GetAssetIndex.
            View.Assert(particle.SoundTypeIndex >= 0 && particle.SoundTypeIndex < hxFxSoundResources.Count);
            var otherResources = hxFxSoundResources[particle.SoundTypeIndex];
            AudioEntityGUID existingRegistry;
            // For a new id, a GUID is generated and stored, inserted into particuleUniqueIds at
            // the merge position, and registered. The start event is posted when the resource has
            // one.
            if (!audioEntityGuidsByParticuleIndex.TryGetValue(particle.UniqueId, out existingRegistry))
            {
                if (otherResources != null && otherResources.StartAudioMaterial == null && otherResources.StopAudioMaterial == null)
                {
                    Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Graphics, "Audio resource have no materials linked.");
                }

                existingRegistry = audioManagmentService.GenerateGUID();
                audioEntityGuidsByParticuleIndex.Add(particle.UniqueId, existingRegistry);
                particuleUniqueIds.Insert(currentParticleIndex, new ParticuleInfo(particle.UniqueId, particle.SoundTypeIndex));

                audioManagmentService.RegisterAudioEntity(existingRegistry, "HxFxAudioEmitter", listenerFlags);
                if (otherResources != null && otherResources.StartAudioMaterial != null)
                {
                    audioService.PostEvent(otherResources.StartAudioMaterial, existingRegistry);
                }
            }

            // Direction and Up arrive octahedrally encoded in two components and are decoded
            // before the entity is positioned.
            var direction = DecodeOct(particle.Direction);
            var up = DecodeOct(particle.Up);
            audioManagmentService.SetAudioEntityPosition(existingRegistry, particle.Pos, direction, up);
            if (otherResources != null && otherResources.IsDopplerEffectActivated && cachedAudioReceiver != null)
            {
                // The velocity passed is the particle speed along its decoded direction.
                float pitch = AudioHelpers.ComputeDopplerPitch(particle.Pos, particle.Speed * direction, cachedAudioReceiver.Position, cachedAudioReceiver.Speed, otherResources.DopplerFactor);
                audioManagmentService.SetDopplerFactor(existingRegistry, pitch);
            }

            // Entries ahead of this particle's id in particuleUniqueIds belong to particles absent
            // this frame. Each removal shifts the list, so the same index is checked again. E.g.
            // with list [A, B, C] and particles A, C, reaching C removes B and leaves [A, C].
            while (currentParticleIndex < particuleUniqueIds.Count && particuleUniqueIds[currentParticleIndex].UniqueId != particle.UniqueId)
            {
                OnParticuleDisappear(currentParticleIndex);
            }

            ++currentParticleIndex;
            previousParticle = particle;
        }

        // Anything past the last matched entry is gone; removing from the end keeps the remaining
        // indices valid.
        for (int currentIndex = particuleUniqueIds.Count - 1; currentIndex >= currentParticleIndex; currentIndex--)
        {
            OnParticuleDisappear(currentIndex);
        }
    }

    /// <summary>
    /// Creates all lookup state; the null entry at slot 0 is what GetAssetIndex returns for a null
    /// asset.
    /// </summary>
    public override void Load(IHxFxSystem hxFxSystemManager)
    {
        base.Load(hxFxSystemManager);

        hxFxSoundResources = new List<HxFxAudioResource>();
        hxFxSoundResources.Add(null);

        hxFxSoundResourceToResourceIndex = new Dictionary<HxFxAudioResource, int>();
        particuleUniqueIds               = new List<ParticuleInfo>();

        audioEntityGuidsByParticuleIndex = new Dictionary<uint, AudioEntityGUID>();

        audioService            = Services.GetService<IAudioService>();
        audioManagmentService   = Services.GetService<IAudioManagmentService>();
    }

    public override void Unload()
    {
        base.Unload();

        // Runs only after a Load. It stops and unregisters every live entity before dropping the
        // resource tables.
        if(hxFxSoundResources != null)
        {
            for (int currentIndex = particuleUniqueIds.Count - 1; currentIndex >= 0; currentIndex--)
            {
                OnParticuleDisappear(currentIndex);
            }

            hxFxSoundResources.Clear();
            hxFxSoundResources = null;

            hxFxSoundResourceToResourceIndex.Clear();
            hxFxSoundResourceToResourceIndex = null;
        }
    }

    /// <summary>
    /// Leaves position and rotation unchanged when no service or receiver is available.
    /// </summary>
    protected override void GetListenerInfo(ref U.Vector3 position, ref U.Quaternion rotation)
    {
        if (audioManagmentService != null)
        {
            var cachedAudioReceiver = audioManagmentService.GetAudioReceiver(listenerFlags);
            if (cachedAudioReceiver != null)
            {
                position = cachedAudioReceiver.transform.position;
                rotation = cachedAudioReceiver.transform.rotation;
            }
        }
    }

    /// <summary>
    /// The default sound source has UniqueId 0, the same id as PreEvolve's starting sentinel.
    /// </summary>
    protected override HxSoundSourceParticle GetDefaultValue()
    {
        return new HxSoundSourceParticle() { UniqueId = 0 };
    }

    /// <summary>
    /// Maps a pair encoded in [0,1] back to a unit vector by octahedral decoding. The pair is moved
    /// to [-1,1], z = 1 - |x| - |y|, and points with z below 0 are folded back from the lower half.
    /// E.g. (0.5, 0.5) gives (0, 0, 1), (1, 0.5) gives (1, 0, 0) and (1, 1) gives (0, 0, -1).
    /// </summary>
    private static U.Vector3 DecodeOct(U.Vector2 encodedDirection)
    {
        U.Vector2 toDir = new U.Vector2((encodedDirection.x * 2) - 1, (encodedDirection.y * 2) - 1);
        U.Vector3 result = U.Vector3.zero;
        var xAbs = U.Mathf.Abs(toDir.x);
        var yAbs = U.Mathf.Abs(toDir.y);
        result.z = 1 - xAbs - yAbs;
        if (result.z >= 0.0f)
        {
            result.x = toDir.x;
            result.y = toDir.y;
        }
        else
        {
            result.x = (1 - yAbs) * (toDir.x >= 0.0 ? 1.0f : -1.0f);
            result.y = (1 - xAbs) * (toDir.y >= 0.0 ? 1.0f : -1.0f);
        }

        return result.normalized;
    }

    /// <summary>
    /// Posts the stop event if the resource has one, unregisters the entity and forgets its id. The
    /// list entry is removed even when no entity was found.
    /// </summary>
    private void OnParticuleDisappear(int particuleIndex)
    {
        var particle = particuleUniqueIds[particuleIndex];
        AudioEntityGUID existingRegistry;
        if (audioEntityGuidsByParticuleIndex.TryGetValue(particle.UniqueId, out existingRegistry))
        {
            View.Assert(particle.SoundTypeIndex >= 0 && particle.SoundTypeIndex < hxFxSoundResources.Count);
            var otherResources = hxFxSoundResources[particle.SoundTypeIndex];
            if (otherResources != null && otherResources.StopAudioMaterial != null)
            {
                audioService.PostEvent(otherResources.StopAudioMaterial, existingRegistry);
            }

            audioManagmentService.UnregisterAudioEntity(existingRegistry);
            audioEntityGuidsByParticuleIndex.Remove(particle.UniqueId);
        }

        particuleUniqueIds.RemoveAt(particuleIndex);
    }
}
