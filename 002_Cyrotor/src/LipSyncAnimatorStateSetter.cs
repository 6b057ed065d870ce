/*
 * Switches a child Animator between three mutually exclusive attitude bools. Calling SetNeutral,
 * SetFriendly or SetHostile with true first clears all three and then sets its own. Called with
 * false, each one clears only its own bool, which is what keeps ResetAnimBools from recursing. The
 * Animator is looked up among the children on first use and then cached.
 */
using Cyrotor;
using RogoDigital.Lipsync;
using UnityEngine;

public class LipSyncAnimatorStateSetter : MonoBehaviour
{
    private static readonly StaticString NeutralStateName = "State_Neutre";
    private static readonly StaticString HostileStateName = "State_Haine";
    private static readonly StaticString FriendlyStateName = "State_Ami";

    private Animator animator;

    public Animator Animator
    {
        get
        {
            if (this.animator == null)
            {
                this.animator = this.GetComponentInChildren<Animator>();
            }
            return this.animator;
        }
    }

    private void SetAnimBool(string boolName, bool value = true)
    {
        this.Animator.SetBool(boolName, value);
    }

    public void SetNeutral(bool value = true)
    {
        if (value)
        {
            this.ResetAnimBools();
        }
        this.Animator.SetBool(NeutralStateName, value);
    }

    public void SetFriendly(bool value = true)
    {
        if (value)
        {
            this.ResetAnimBools();
        }
        this.Animator.SetBool(FriendlyStateName, value);
    }

    public void SetHostile(bool value = true)
    {
        if (value)
        {
            this.ResetAnimBools();
        }
        this.Animator.SetBool(HostileStateName, value);
    }

    private void ResetAnimBools()
    {
        this.SetNeutral(false);
        this.SetFriendly(false);
        this.SetHostile(false);
    }

}
