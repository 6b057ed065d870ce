/*
 * Fires animation events each frame. For each animator layer it compares the current state and
 * time with last frame's and asks MecanimEventData for events inside the elapsed in-loop window.
 * It then executes everything it collected. It keeps last frame's state per layer and the
 * controller ID, and starts over when the runtime controller changes.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

[RequireComponent(typeof(MecanimEventData))]
public class MecanimEventInterpreter : MonoBehaviour
{
    private Animator animator;

    /// <summary>
    /// -1 makes the first valid Update treat the controller as changed, which sizes lastStates and
    /// fires events from time 0.
    /// </summary>
    [NonSerialized]
    private int currentAnimatorControllerId = -1;
    /// <summary>
    /// Last frame's state per layer, resized to the layer count on each controller change.
    /// </summary>
    private AnimatorStateInfo[] lastStates;
    private MecanimEventData mecanimEventData;

    [NonSerialized]
    private bool loaded;

    public bool IsValid
    {
        get
        {
            return this.animator != null && this.animator.runtimeAnimatorController != null && this.mecanimEventData != null;
        }
    }

    public void AddMecanimEvents(int animatorControllerId, int layerIndex, int stateHash, float lastNormalizedTime, float currentNormalizedTime, List<MecanimEvent> toFill)
    {
        this.mecanimEventData.AddMecanimEvents(this.animator, animatorControllerId, layerIndex, stateHash, lastNormalizedTime, currentNormalizedTime, toFill);
    }

    private void Awake()
    {
        this.Load();
    }

    private void Load()
    {
        this.animator = this.GetComponentInChildren<Animator>();
        this.mecanimEventData = this.GetComponent<MecanimEventData>();
        this.loaded = true;
    }

    /// <summary>
    /// Returns to the state before Load; Update then returns early because IsValid is false.
    /// </summary>
    private void Unload()
    {
        this.animator = null;
        this.mecanimEventData = null;
        this.lastStates = null;
        this.currentAnimatorControllerId = -1;
        this.loaded = false;
    }

    private void Update()
    {
        if (!IsValid)
        {
            return;
        }

        int currentAnimatorControllerId = this.animator.runtimeAnimatorController.GetInstanceID();
        int layersCount = this.animator.layerCount;
        if (currentAnimatorControllerId != this.currentAnimatorControllerId)
        {
            this.ResetLastEvents(layersCount);
        }

        mecanimEvents.Clear();

        // Layers
        for (int i = 0; i < layersCount; i++)
        {
            var currentState = this.animator.GetCurrentAnimatorStateInfo(i);
            float currentNormalizedTime = currentState.normalizedTime;
            int currentNormalizedLoopTime = (int)currentNormalizedTime;
            // Fractional part within the current loop; normalizedTime 2.3 gives loop 2 and 0.3 in
            // loop.
            float currentNormalizedTimeInLoop = currentNormalizedTime - currentNormalizedLoopTime;

            if (currentAnimatorControllerId != this.currentAnimatorControllerId)
            {
                this.AddMecanimEvents(currentAnimatorControllerId, i, currentState.fullPathHash, 0f, currentNormalizedTimeInLoop, mecanimEvents);
            }
            else
            {
                var lastState = this.lastStates[i];

                if (currentState.fullPathHash == lastState.fullPathHash)
                {                
                    float lastLoopTime = lastState.normalizedTime;
                    int lastNormalizedLoopTime = (int)lastLoopTime;
                    float lastNormalizedTimeInLoop = lastLoopTime - lastNormalizedLoopTime;

                    // A loop boundary was crossed, so the rest of the previous loop fires, then
                    // the start of the new one. For example, 1.8 to 2.1 checks [0.8, 1.00001) then
                    // [0, 0.1). The bound just above 1 lets events at 1.0 fire, and if several
                    // loops were skipped each event still fires once.
                    if (currentNormalizedLoopTime != lastNormalizedLoopTime)
                    {
                        this.AddMecanimEvents(currentAnimatorControllerId, i, currentState.fullPathHash, lastNormalizedTimeInLoop, 1.00001f, mecanimEvents);
                        this.AddMecanimEvents(currentAnimatorControllerId, i, currentState.fullPathHash, 0f, currentNormalizedTimeInLoop, mecanimEvents);
                    }
                    else
                    {
                        this.AddMecanimEvents(currentAnimatorControllerId, i, currentState.fullPathHash, lastNormalizedTimeInLoop, currentNormalizedTimeInLoop, mecanimEvents);
                    }
                }
                else
                {
                    // A new state in this layer fires from its start up to the current time.
                    this.AddMecanimEvents(currentAnimatorControllerId, i, currentState.fullPathHash, 0f, currentNormalizedTimeInLoop, mecanimEvents);
                }
            }

            this.lastStates[i] = currentState;
        }

        // Events run only after all layers are sampled, in layer order.
        if (mecanimEvents != null)
        {
            for (int i = 0; i < mecanimEvents.Count; i++)
            {
                mecanimEvents[i].Execute();
            }
        }
        this.currentAnimatorControllerId = currentAnimatorControllerId;
    }

    private void ResetLastEvents(int layersCount)
    {
        this.lastStates = new AnimatorStateInfo[layersCount];
    }

    /// <summary>
    /// Shared by every interpreter instance and cleared at the start of each Update, so it holds
    /// one instance's events at a time.
    /// </summary>
    private static List<MecanimEvent> mecanimEvents = new List<MecanimEvent>();
}
