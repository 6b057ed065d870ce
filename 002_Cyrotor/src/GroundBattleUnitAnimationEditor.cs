/*
 * Editor helper for previewing unit animations. OnValidate removes an "Affinity" prefix from the
 * faction name and loads the override controller found under the faction and troop-type path. The
 * empty event handlers give the clips' animation events a receiver on this object.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;

public class GroundBattleUnitAnimationEditor : MonoBehaviour
{
    [SerializeField]
    private string faction;
    [SerializeField]
    private GroundBattleTroopType troopType;

    private Animator animator;

    public void OnInstantiateImpactAnimEvent()
    {

    }

    public void OnPlayAudioMaterialAnimEvent(AudioMaterial audioMaterial)
    {

    }

    private void OnValidate()
    {
        if (faction.StartsWith("Affinity"))
        {
            faction = faction.Substring("Affinity".Length);
        }

        if (this.animator == null)
        {
            this.animator = GetComponent<Animator>();
        }

        string overridePath = "Prefabs/Game/GroundBattle/AnimationOverrideControllers/" + faction + "/" + troopType + "/AnimOverride";
        this.animator.runtimeAnimatorController = Resources.Load(overridePath) as AnimatorOverrideController;
    }
}
