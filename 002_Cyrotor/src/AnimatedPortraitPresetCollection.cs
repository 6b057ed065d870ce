/*
 * Stores portrait presets in a ScriptableObject asset and finds them by name. GetPresetNamed
 * returns the first preset whose Name matches, or null when none does; GetPresetNameList copies
 * the names in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatedPortraitPresetCollection : ScriptableObject
{
    /// <summary>
    /// Lets data saved under the old name presets still load into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("presets")]
    public List<AnimatedPortraitPreset> Presets;

    public string[] GetPresetNameList()
    {
        string[] presetNames = new string[Presets.Count];
        for (int i = 0; i < presetNames.Length; i++)
        {
            presetNames[i] = Presets[i].Name;
        }
        return presetNames;
    }

    public AnimatedPortraitPreset GetPresetNamed(string name)
    {
        for (int i = 0; i < Presets.Count; i++)
        {
            if (Presets[i].Name == name) { return Presets[i]; }
        }
        return null;
    }
}
