/*
 * Pairs the attacking and defending flotillas on trajectories taken from a match definition. The
 * constructor gives both flotillas the definition's targeting ranges and builds one trajectory per
 * defined side, optionally swapped and mirrored on Z. It then computes bounds enclosing both
 * trajectories, and these bounds carry the match position. SetPosition moves the trajectories and
 * recenters the bounds, and RefreshBounds recomputes them from the trajectories. Dispose releases
 * the trajectories this object created but not the flotillas.
 */
using System;
using UnityEngine;

public class EncounterFlotillaMatch : IDisposable
{
    private bool disposed;

    /// <summary>
    /// definition must not be null. Either flotilla may be null, and each non-null one is given the
    /// definition's TargetingRanges.
    /// </summary>
    public EncounterFlotillaMatch(EncounterFlotillaMatchDefinition definition, bool reverseTrajectories, EncounterFlotilla attacker, EncounterFlotilla defender)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        this.Definition = definition;
        this.Attacker = attacker;
        if (this.Attacker != null)
        {
            this.Attacker.AvailableTargetingRanges = this.Definition.TargetingRanges;
        }

        this.Defender = defender;
        if (this.Defender != null)
        {
            this.Defender.AvailableTargetingRanges = this.Definition.TargetingRanges;
        }

        // Must run last, because it relies on Definition being set and ends by computing Bounds,
        // which Position depends on.
        this.BuildTrajectories(reverseTrajectories);
    }

    /// <summary>
    /// Gets the match definition.
    /// </summary>
    public EncounterFlotillaMatchDefinition Definition { get; private set; }

    public EncounterFlotilla Attacker { get; private set; }

    public EncounterFlotilla Defender { get; private set; }

    /// <summary>
    /// Gets the flotilla trajectory from the attacker point of view.
    /// </summary>
    public EncounterFlotillaTrajectory AttackerTrajectory { get; private set; }

    /// <summary>
    /// Gets the flotilla trajectory from the defender point of view.
    /// </summary>
    public EncounterFlotillaTrajectory DefenderTrajectory { get; private set; }

    /// <summary>
    /// Gets the approximative position of the match.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            return this.Bounds.center;
        }
    }

    /// <summary>
    /// Gets the match bounds, allowing to know where is this match.
    /// </summary>
    public Bounds Bounds { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Set a new position for this match and update all its components accordingly.
    /// </summary>
    public void SetPosition(Vector3 newPosition, bool updateHierarchy = true)
    {
        if (updateHierarchy)
        {
            // The translation is the offset from the current center. For example, moving the
            // center from (0,0,0) to (10,0,2) shifts both trajectories by (10,0,2). With
            // updateHierarchy false only the bounds move, keeping their size.
            Vector3 translation = (newPosition - this.Bounds.center);

            if (this.AttackerTrajectory != null)
            {
                this.AttackerTrajectory.Translate(translation);
            }

            if (this.DefenderTrajectory != null)
            {
                this.DefenderTrajectory.Translate(translation);
            }
        }

        this.Bounds = new Bounds(newPosition, this.Bounds.size);
    }

    /// <summary>
    /// Updates the global bounds of this match.
    /// </summary>
    public void RefreshBounds()
    {
        // Starting at opposite infinities means a missing side leaves the other side's extremes
        // untouched under Min and Max.
        Vector3 attackerMin = Vector3.one * float.PositiveInfinity;
        Vector3 attackerMax = Vector3.one * float.NegativeInfinity;
        Vector3 defenderMin = Vector3.one * float.PositiveInfinity;
        Vector3 defenderMax = Vector3.one * float.NegativeInfinity;

        if (this.AttackerTrajectory != null)
        {
            attackerMin = this.AttackerTrajectory.Bounds.min;
            attackerMax = this.AttackerTrajectory.Bounds.max;
        }

        if (this.DefenderTrajectory != null)
        {
            defenderMin = this.DefenderTrajectory.Bounds.min;
            defenderMax = this.DefenderTrajectory.Bounds.max;
        }

        Vector3 min = Vector3.Min(attackerMin, defenderMin);
        Vector3 max = Vector3.Max(attackerMax, defenderMax);
        // For example, min (-5,0,0) and max (15,4,0) give center (5,2,0) and size (20,4,0).
        Vector3 bass = (min + max) / 2f;
        Vector3 size = max - min;

        this.Bounds = new Bounds(bass, size);
    }

    /// <summary>
    /// Loads trajectory's nodes from the definitions
    /// </summary>
    private void BuildTrajectories(bool reverseTrajectories)
    {
        // Reversing swaps roles: AttackerTrajectory is built from the defending definition and
        // DefenderTrajectory from the attacking one, each mirrored along Z. Otherwise each side
        // keeps its own definition unmirrored.
        EncounterFlotillaTrajectory.ReversedAxis reversedAxis = EncounterFlotillaTrajectory.ReversedAxis.None;
        if (reverseTrajectories)
        {
            reversedAxis = EncounterFlotillaTrajectory.ReversedAxis.Z;

            if (this.Definition.AttackerTrajectoryDefinition != null)
            {
                this.DefenderTrajectory = new EncounterFlotillaTrajectory(this.Definition.AttackerTrajectoryDefinition, reversedAxis);
            }

            if (this.Definition.DefenderTrajectoryDefinition != null)
            {
                this.AttackerTrajectory = new EncounterFlotillaTrajectory(this.Definition.DefenderTrajectoryDefinition, reversedAxis);
            }
        }
        else
        {
            if (this.Definition.AttackerTrajectoryDefinition != null)
            {
                this.AttackerTrajectory = new EncounterFlotillaTrajectory(this.Definition.AttackerTrajectoryDefinition, reversedAxis);
            }

            if (this.Definition.DefenderTrajectoryDefinition != null)
            {
                this.DefenderTrajectory = new EncounterFlotillaTrajectory(this.Definition.DefenderTrajectoryDefinition, reversedAxis);
            }
        }

        this.RefreshBounds();
    }

    /// <summary>
    /// Repeat calls return at once; the flag is only set on the disposing path, which the public
    /// Dispose always takes. Trajectories are disposed and cleared and the definition reference is
    /// dropped. The flotillas are left to whoever owns them.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            if (this.AttackerTrajectory != null)
            {
                this.AttackerTrajectory.Dispose();
                this.AttackerTrajectory = null;
            }

            if (this.DefenderTrajectory != null)
            {
                this.DefenderTrajectory.Dispose();
                this.DefenderTrajectory = null;
            }

            this.Definition = null;
            this.disposed = true;
        }
    }
}
