using Cyrotor.Unity.Audio;
using UnityEngine;
using Cyrotor;

/// <summary>
/// Component used in inspector to fill audio material in prefab
/// </summary>
public class ModuleTurretAudioData : MonoBehaviour
{
    [SerializeField]
    private AudioMaterial alignmentStart;

    [SerializeField]
    private AudioMaterial alignmentEnd;

    /// <summary>
    /// Both getters return null when the prefab leaves the field empty in the inspector.
    /// </summary>
    public AudioMaterial AlignmentStart
    {
        get
        {
            return this.alignmentStart;
        }
    }

    public AudioMaterial AlignmentEnd
    {
        get
        {
            return this.alignmentEnd;
        }
    }
}
