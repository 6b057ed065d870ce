/*
 * Refers to a preset by collection and name and resolves it lazily. The Preset getter looks the
 * name up again whenever nothing is cached or the cached preset's Name differs from presetName;
 * with no collection it returns whatever is cached, which may be null.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatedPortraitPresetRef
{
    public AnimatedPortraitPreset Preset
    {
        get
        {
            if (this.preset == null || this.preset.Name != this.presetName)
            {
                if (this.collection != null)
                {
                    this.preset = this.collection.GetPresetNamed(this.presetName);
                }
            }
            return this.preset;
        }
    }

    public AnimatedPortraitPresetCollection Collection
    {
        get
        {
            return this.collection;
        }
    }

    public string PresetName
    {
        get
        {
            return this.presetName;
        }
    }

    /// <summary>
    /// Not serialized, so after loading it is rebuilt from collection and presetName on the first
    /// read of Preset.
    /// </summary>
    private AnimatedPortraitPreset preset;

    [SerializeField]
    private AnimatedPortraitPresetCollection collection;

    [SerializeField]
    private string presetName = string.Empty;
}
