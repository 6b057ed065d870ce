/*
 * Scene component that shows a flotilla match. Binding a match moves this transform to the match
 * center and creates one child GameObject with an EncounterFlotillaTrajectoryBuilder per existing
 * trajectory. Each Update recomputes the match bounds and sets IsPositionUpToDate when the bounds
 * center coincides with the transform; the gizmo shows this as white or grey. PrepareForSaving
 * copies the live Bezier paths back into the trajectory definitions, relative to the match center.
 */
using UnityEngine;

public class EncounterFlotillaMatchController : MonoBehaviour
{
    private EncounterFlotillaMatch flotillaMatch;

    private EncounterFlotillaTrajectoryBuilder attackerTrajectoryBuilder;

    private EncounterFlotillaTrajectoryBuilder defenderTrajectoryBuilder;

    /// <summary>
    /// Indicates the position of the match at the previous frame. Allows to detect any update.
    /// </summary>
    private Vector3 previousPosition;

    /// <summary>
    /// Gets a value indicating whether the match is up to date, using the last transform position.
    /// </summary>
    public bool IsPositionUpToDate { get; private set; }

    /// <summary>
    /// Gets the attached flotilla match.
    /// </summary>
    public EncounterFlotillaMatch FlotillaMatch { get { return this.flotillaMatch; } }

    /// <summary>
    /// Binds the specified match to this controller.
    /// </summary>
    public void BindFlotillaMatch(EncounterFlotillaMatch match)
    {
        // Rebinding the same match keeps the current builders instead of destroying and recreating
        // them.
        if (this.flotillaMatch == match)
        {
            return;
        }

        // The old builders' GameObjects are destroyed immediately, so passing null unbinds and
        // leaves no builders behind.
        if (this.attackerTrajectoryBuilder != null)
        {
            Object.DestroyImmediate(this.attackerTrajectoryBuilder.gameObject);
            this.attackerTrajectoryBuilder = null;
        }

        if (this.defenderTrajectoryBuilder != null)
        {
            Object.DestroyImmediate(this.defenderTrajectoryBuilder.gameObject);
            this.defenderTrajectoryBuilder = null;
        }

        this.flotillaMatch = match;

        if (this.flotillaMatch != null)
        {
            // Set before the builders are created, so they are parented under a transform that is
            // already at the match center.
            this.transform.position = this.flotillaMatch.Position;
            this.previousPosition = this.transform.position;

            if (this.flotillaMatch.AttackerTrajectory != null)
            {
                this.attackerTrajectoryBuilder = this.CreateTrajectoryBuilder(this.flotillaMatch.AttackerTrajectory);
            }

            if (this.flotillaMatch.DefenderTrajectory != null)
            {
                this.defenderTrajectoryBuilder = this.CreateTrajectoryBuilder(this.flotillaMatch.DefenderTrajectory);
            }
        }
    }

    /// <summary>
    /// Sets a new position to this match.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        // Only this transform moves; the match itself is not moved here, and each builder is asked
        // to refresh its trajectory at once.
        this.transform.position = position;

        if (this.attackerTrajectoryBuilder != null)
        {
            this.attackerTrajectoryBuilder.ForceRefreshTrajectory();
        }

        if (this.defenderTrajectoryBuilder != null)
        {
            this.defenderTrajectoryBuilder.ForceRefreshTrajectory();
        }
    }

    /// <summary>
    /// Translates all nodes and curvature so that they absolutely respect to the barycenter.
    /// </summary>
    public void PrepareForSaving()
    {
        // Requires a bound match. Each live path is cloned so the definition does not share the
        // runtime object, then shifted by minus the match center. For example, a node at (12,0,3)
        // with center (10,0,0) is stored as (2,0,3).
        if (this.FlotillaMatch.AttackerTrajectory != null)
        {
            this.FlotillaMatch.AttackerTrajectory.Definition.BezierPath = (Cyrotor.Math.BezierPathDetailedInterpolation)this.FlotillaMatch.AttackerTrajectory.BezierPath.Clone();
            this.FlotillaMatch.AttackerTrajectory.Definition.BezierPath.Translate(-this.FlotillaMatch.Position);
        }
        if (this.FlotillaMatch.DefenderTrajectory != null)
        {
            this.FlotillaMatch.DefenderTrajectory.Definition.BezierPath = (Cyrotor.Math.BezierPathDetailedInterpolation)this.FlotillaMatch.DefenderTrajectory.BezierPath.Clone();
            this.FlotillaMatch.DefenderTrajectory.Definition.BezierPath.Translate(-this.FlotillaMatch.Position);
        }
    }

    private EncounterFlotillaTrajectoryBuilder CreateTrajectoryBuilder(EncounterFlotillaTrajectory flotillaTrajectory)
    {
        // The child is named after the trajectory definition and parented to this transform before
        // the builder component is added and bound.
        GameObject gameObject = new GameObject(flotillaTrajectory.Definition.Name);
        if (gameObject == null)
        {
            return null;
        }

        gameObject.transform.parent = this.transform;
        EncounterFlotillaTrajectoryBuilder controller = gameObject.AddComponent<EncounterFlotillaTrajectoryBuilder>();
        if (controller != null)
        {
            controller.BindFlotillaTrajectory(flotillaTrajectory);
        }
        return controller;
    }

    private void Update()
    {
        if (this.flotillaMatch == null)
        {
            return;
        }

        // Bounds are recomputed every frame so Position follows edits to the trajectories.
        // Comparing against float.Epsilon effectively demands exact equality.
        this.flotillaMatch.RefreshBounds();
        this.IsPositionUpToDate = Vector3.Distance(this.flotillaMatch.Position, this.transform.position) <= float.Epsilon;

        this.previousPosition = this.transform.position;
    }

    private void RecenterTransformAccordingToMatchBounds()
    {
        // Moves the transform onto the match center and shifts both builders by the opposite
        // offset. For example, center (4,0,0) and transform (0,0,0) give offset (4,0,0), and the
        // builders are translated by (-4,0,0). Nothing happens when the offset is within
        // float.Epsilon.
        Vector3 recenterOffset = this.flotillaMatch.Position - this.transform.position;
        if (recenterOffset.magnitude > float.Epsilon)
        {
            if (this.attackerTrajectoryBuilder != null)
            {
                this.attackerTrajectoryBuilder.Translate(-recenterOffset);
            }

            if (this.defenderTrajectoryBuilder != null)
            {
                this.defenderTrajectoryBuilder.Translate(-recenterOffset);
            }

            this.transform.position = this.flotillaMatch.Position;
            this.IsPositionUpToDate = true;
        }
    }

    #region Rendering

    /// <summary>
    /// Draw scene's elements when the script is inside the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        // Draws the match bounds, white when the transform matches the bounds center and grey
        // otherwise. Nothing is drawn when no match is bound.
        if (this.flotillaMatch != null)
        {
            if (this.IsPositionUpToDate)
            {
                Gizmos.color = Color.white;
            }
            else
            {
                Gizmos.color = Color.grey;
            }

            Gizmos.DrawWireCube(this.flotillaMatch.Bounds.center, this.flotillaMatch.Bounds.size);
        }
    }
    #endregion // Rendering
}
