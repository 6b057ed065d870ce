/*
 * Moves its own transform to follow an EncounterEntityMotionFollower, which the owning squadron
 * creates and registers on its motion controller.
 */
using UnityEngine;
public class GalaxyEncounterSquadronUnit_Debug : MonoBehaviour
{
    public EncounterEntityMotionFollower MotionFollower { get; private set; }

    public Vector3 FormationOffset { get; set; }

    public void ResetMotionFollower()
    {
        if (this.MotionFollower != null)
        {
            this.MotionFollower.Dispose();
        }
        // The previous follower is disposed and a new one is built from the current
        // FormationOffset, so the offset must be set first.
        this.MotionFollower = new EncounterEntityMotionFollower(this.FormationOffset, 0.0);
    }

    protected void Update()
    {
        if (this.MotionFollower == null)
        {
            return;
        }
        base.transform.position = this.MotionFollower.Position;
        base.transform.rotation = this.MotionFollower.Rotation;
    }
}
