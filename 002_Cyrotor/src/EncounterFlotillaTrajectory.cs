/*
 * Wraps a trajectory definition with its own Bezier path, which can be mirrored on any of the
 * three axes, and keeps an axis-aligned box around the path's arc positions. The constructor
 * rejects a null definition, then BuildBezierPath clones, initialises, mirrors and builds the
 * curve before it computes the bounds. Position is the centre of the bounds, so Translate moves
 * the path and shifts the box without recomputing it, while RefreshBounds recomputes the box from
 * the arcs.
 */
using System;
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class EncounterFlotillaTrajectory : IDisposable
{
    /// <summary>
    /// Flag values are powers of two, so they combine; X | Z (value 5) mirrors on both X and Z.
    /// </summary>
    [System.Flags]
    public enum ReversedAxis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }

    public EncounterFlotillaTrajectoryDefinition Definition { get; private set; }

    public BezierPathDetailedInterpolation BezierPath { get; set; }

    public Vector3 Position
    {
        get { return Bounds.center; }
    }

    public Bounds Bounds { get; private set; }

    public void Translate(Vector3 translationOffset)
    {
        if (BezierPath != null)
        {
            BezierPath.Translate(translationOffset);
        }

        Bounds = new Bounds(Position + translationOffset, Bounds.size);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    public void RefreshBounds()
    {
        var trajectoryMinPoint = Vector3.one * float.PositiveInfinity;
        var trajectoryMaxPoint = Vector3.one * float.NegativeInfinity;
        if (BezierPath != null && BezierPath.IsValid)
        {
            var arcCount = BezierPath.GetArcsCount();
            for (int index = 0; index < arcCount; index++)
            {
                var arc = BezierPath.GetArcByIndex(index);
                var point = arc.Position;

                trajectoryMinPoint = Vector3.Min(point, trajectoryMinPoint);
                trajectoryMaxPoint = Vector3.Max(point, trajectoryMaxPoint);
            }

            // Arc positions (0,0,0), (4,2,0) and (2,-2,6) give min (0,-2,0) and max (4,2,6), so
            // the centre is (2,0,3) and the size is (4,4,6).
            var boundCenter = (trajectoryMinPoint + trajectoryMaxPoint) / 2f;
            var boundSize = trajectoryMaxPoint - trajectoryMinPoint;
            Bounds = new Bounds(boundCenter, boundSize);
        }
        else
        {
            // A missing or invalid path gives a zero-sized box at the origin.
            Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public EncounterFlotillaTrajectory(EncounterFlotillaTrajectoryDefinition definition, ReversedAxis reversedAxis = ReversedAxis.None)
    {
        if (definition == null)
        {
            throw new ArgumentNullException("definition");
        }

        this.Definition = definition;
        BuildBezierPath(reversedAxis);
    }

    private void BuildBezierPath(ReversedAxis reversedAxis)
    {
        if (Definition.BezierPath == null)
            throw new Cyrotor.Diagnostics.Exception("The trajectory {0} does not define a bezier path.", Definition.Name);

        // Mirroring and building act on the object returned by Clone, not on
        // Definition.BezierPath.
        BezierPath = (BezierPathDetailedInterpolation)Definition.BezierPath.Clone();
        BezierPath.InitCurve();

        if ((reversedAxis & ReversedAxis.X) == ReversedAxis.X)
            BezierPath.MirrorX();

        if ((reversedAxis & ReversedAxis.Y) == ReversedAxis.Y)
            BezierPath.MirrorY();

        if ((reversedAxis & ReversedAxis.Z) == ReversedAxis.Z)
            BezierPath.MirrorZ();

        // Mirrors are applied between InitCurve and BuildCurve, and the bounds are computed only
        // after the curve is built.
        BezierPath.BuildCurve();

        RefreshBounds();
    }

    private bool disposed;
    private void Dispose(bool disposing)
    {
        // A second call returns early once disposal has completed.
        if (disposed)
            return;

        if (disposing)
        {
            // Dispose here (managed objects)

            BezierPath.Dispose();
            BezierPath = null;

            Definition = null;

            disposed = true;
        }
    }
}
