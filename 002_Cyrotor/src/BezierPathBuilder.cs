/*
 * Keeps a Bezier path editable in the scene by mirroring its control points and handles as sphere
 * GameObjects under this component's transform. Data flows both ways: BindBezierPath and
 * CreateHandles copy positions from the path onto the spheres, and RefreshTrajectory copies sphere
 * positions back into the path and rebuilds the curve. Each control point gets a HandleConstraint
 * that drags its handles with it and keeps them on one line through the point. OnTransformUpdate
 * sends a moved transform to the constraint that knows it, then rebuilds. The controlPoints,
 * handles and handleConstraints lists are matched by index, so they must change together.
 */
using Cyrotor.Math;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BezierPathBuilder : MonoBehaviour
{
    /// <summary>
    /// Ties one control point to the handles that belong to it, so moving either one keeps the
    /// tangent through the point straight.
    /// </summary>
    [Serializable]
    public class HandleConstraint : IDisposable
    {
        public Transform ControlPoint;

        public List<Transform> Handles;

        private bool disposed;

        public HandleConstraint(Transform controlPoint)
        {
            ControlPoint = controlPoint;
            Handles = new List<Transform>();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Ignores duplicates, so an end point that is given the same handle twice still lists it
        /// once.
        /// </summary>
        public void AddHandle(Transform handle)
        {
            if (!Handles.Contains(handle))
            {
                Handles.Add(handle);
            }
        }

        public bool IsRegistered(Transform transform)
        {
            if (transform == ControlPoint)
            {
                return true;
            }
            return Handles.Contains(transform);
        }

        /// <summary>
        /// A moved control point carries all its handles by the same delta. A moved handle swings
        /// every other handle to the opposite side of the point, and each keeps its own distance.
        /// Example: point at origin, moved handle at (1,0,0), other handle 2 away: direction is
        /// (-1,0,0) and the other handle lands at (-2,0,0). If the moved handle sits on the point,
        /// the direction is zero and the other handles land on the point.
        /// </summary>
        public void OnPositionUpdate(Transform transform, Vector3 translationDelta)
        {
            if (transform == ControlPoint)
            {
                for (int i = 0; i < Handles.Count; i++)
                {
                    Handles[i].position += translationDelta;
                }
            }
            if (Handles.Contains(transform))
            {
                Vector3 handleToPoint = ControlPoint.position - transform.position;
                Vector3 direction = handleToPoint.normalized;
                for (int j = 0; j < Handles.Count; j++)
                {
                    if (!(Handles[j] == transform))
                    {
                        float distance = Vector3.Distance(Handles[j].position, ControlPoint.position);
                        Handles[j].position = ControlPoint.position + direction * distance;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only once; later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                ControlPoint = null;
                Handles.Clear();
                disposed = true;
            }
        }
    }

    public bool DisplayColoredSections;

    protected List<Transform> controlPoints = new List<Transform>();

    protected List<Transform> handles = new List<Transform>();

    protected List<HandleConstraint> handleConstraints = new List<HandleConstraint>();

    /// <summary>
    /// Step size passed to the path when the curve is built. RefreshTrajectory clears the path when
    /// this is 0.001 or less.
    /// </summary>
    protected float precision = 0.05f;

    public BezierPathDetailedInterpolation BezierPath
    {
        get;
        protected set;
    }

    /// <summary>
    /// Destroys the spheres and constraints only when a path was already bound. It then builds one
    /// sphere per control point of the new path, and handle spheres through CreateHandles. Passing
    /// null just unbinds.
    /// </summary>
    public void BindBezierPath(BezierPathDetailedInterpolation bezierPath)
    {
        if (BezierPath != null)
        {
            for (int i = 0; i < handleConstraints.Count; i++)
            {
                handleConstraints[i].Dispose();
            }
            handleConstraints.Clear();
            for (int j = 0; j < controlPoints.Count; j++)
            {
                UnityEngine.Object.DestroyImmediate(controlPoints[j].gameObject);
            }
            controlPoints.Clear();
            for (int k = 0; k < handles.Count; k++)
            {
                UnityEngine.Object.DestroyImmediate(handles[k].gameObject);
            }
            handles.Clear();
        }
        BezierPath = bezierPath;
        if (BezierPath != null)
        {
            // Takes the step size from the path, so building after a bind uses the path's own
            // precision.
            precision = BezierPath.PrecisionStep;
            if (BezierPath.ControlPoints != null)
            {
                for (int l = 0; l < BezierPath.ControlPoints.Count; l++)
                {
                    GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    gameObject.name = "ControlPoint" + l;
                    gameObject.transform.parent = base.transform;
                    gameObject.transform.position = BezierPath.ControlPoints[l];
                    controlPoints.Add(gameObject.transform);
                }
                CreateHandles();
                RefreshTransformScale();
            }
        }
    }

    /// <summary>
    /// Moves the spheres in local space only. The path data catches up on the next
    /// RefreshTrajectory.
    /// </summary>
    public void Translate(Vector3 translationOffset)
    {
        if (BezierPath == null)
        {
            return;
        }
        for (int i = 0; i < controlPoints.Count; i++)
        {
            controlPoints[i].localPosition += translationOffset;
        }
        for (int j = 0; j < handles.Count; j++)
        {
            handles[j].localPosition += translationOffset;
        }
    }

    public void ForceRefreshTrajectory()
    {
        RefreshTrajectory();
    }

    /// <summary>
    /// Deltas with a squared length of float.Epsilon or less are ignored. Only the first constraint
    /// that knows the transform is applied before the rebuild.
    /// </summary>
    public void OnTransformUpdate(Transform transform, Vector3 translationDelta)
    {
        if (BezierPath == null)
        {
            return;
        }
        if (!(translationDelta.sqrMagnitude <= float.Epsilon))
        {
            for (int i = 0; i < handleConstraints.Count; i++)
            {
                if (handleConstraints[i].IsRegistered(transform))
                {
                    handleConstraints[i].OnPositionUpdate(transform, translationDelta);
                    RefreshTrajectory();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Continues the path past its last point, along the line from the last handle to that point,
    /// at three times that length. Example: point (0,0,10) and handle (0,0,8) give tangent (0,0,2),
    /// a new point at (0,0,16) and a rotation facing +z.
    /// </summary>
    public void AddNewStep()
    {
        if (controlPoints.Count == 0 || handles.Count == 0)
        {
            AddNewStep(base.transform.position, base.transform.rotation);
            return;
        }
        Vector3 lastPoint = controlPoints[controlPoints.Count - 1].position;
        Vector3 lastHandle = handles[handles.Count - 1].position;
        Vector3 tangent = lastPoint - lastHandle;
        AddNewStep(lastPoint + tangent * 3f, Quaternion.LookRotation(tangent.normalized));
    }

    /// <summary>
    /// The sphere is created first so its index matches the new control point in the path. The path
    /// must exist before CreateHandles, which reads BezierPath.Handles.
    /// </summary>
    public void AddNewStep(Vector3 defaultPosition, Quaternion defaultRotation)
    {
        CreateControlPointGameObject(defaultPosition, defaultRotation);
        if (BezierPath == null)
        {
            BezierPath = new BezierPathDetailedInterpolation(0.4f);
        }
        BezierPath.AddControlPoint(defaultPosition, defaultRotation);
        CreateHandles();
        RefreshTrajectory();
    }

    protected void CreateControlPointGameObject(Vector3 defaultPosition, Quaternion defaultRotation)
    {
        GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        gameObject.name = "ControlPoint" + controlPoints.Count;
        gameObject.tag = "EditorOnly";
        gameObject.transform.parent = base.transform;
        gameObject.transform.position = defaultPosition;
        gameObject.transform.rotation = defaultRotation;
        controlPoints.Add(gameObject.transform);
    }

    protected void CreateHandleGameObject(Vector3 defaultPosition)
    {
        GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        gameObject.name = "Handle";
        gameObject.tag = "EditorOnly";
        gameObject.transform.parent = base.transform;
        gameObject.transform.position = defaultPosition;
        handles.Add(gameObject.transform);
    }

    /// <summary>
    /// Adds or removes handle spheres until their count matches the path's handle list, then moves
    /// every sphere to its path position. New spheres start at zero and are placed in that final
    /// loop.
    /// </summary>
    protected void CreateHandles()
    {
        if (BezierPath.Handles == null)
        {
            return;
        }
        if (handles.Count < BezierPath.Handles.Count)
        {
            for (int i = handles.Count; i < BezierPath.Handles.Count; i++)
            {
                CreateHandleGameObject(Vector3.zero);
            }
        }
        else if (handles.Count > BezierPath.Handles.Count)
        {
            // Removes from the end so that RemoveAt never shifts an index still to be visited.
            for (int handleIndex = handles.Count - 1; handleIndex >= BezierPath.Handles.Count; handleIndex--)
            {
                UnityEngine.Object.DestroyImmediate(handles[handleIndex].gameObject);
                handles.RemoveAt(handleIndex);
            }
        }
        for (int j = 0; j < handles.Count; j++)
        {
            if (!(handles[j] == null))
            {
                handles[j].position = BezierPath.Handles[j];
            }
        }
        RefreshHandleConstraints();
    }

    /// <summary>
    /// If either list is empty, the old constraints are kept. Otherwise they are rebuilt from
    /// scratch: the first point owns handle 0, the last point owns the last handle, and inner point
    /// i owns handles 2i-1 and 2i. Example: with 3 points and 4 handles, point 1 owns handles 1 and
    /// 2.
    /// </summary>
    protected virtual void RefreshHandleConstraints()
    {
        if (controlPoints.Count <= 0 || handles.Count <= 0)
        {
            return;
        }
        handleConstraints.Clear();
        for (int i = 0; i < controlPoints.Count; i++)
        {
            HandleConstraint handleConstraint = new HandleConstraint(controlPoints[i]);
            if (i == 0)
            {
                handleConstraint.AddHandle(handles[0]);
            }
            else if (i == controlPoints.Count - 1)
            {
                handleConstraint.AddHandle(handles[handles.Count - 1]);
            }
            else
            {
                int handleIndex = i * 2;
                handleConstraint.AddHandle(handles[handleIndex - 1]);
                handleConstraint.AddHandle(handles[handleIndex]);
            }
            handleConstraints.Add(handleConstraint);
        }
    }

    /// <summary>
    /// Writes sphere positions back into the path by index, skipping destroyed spheres.
    /// </summary>
    protected void RefreshHandles()
    {
        for (int i = 0; i < handles.Count; i++)
        {
            if (!(handles[i] == null))
            {
                BezierPath.Handles[i] = handles[i].position;
            }
        }
    }

    protected void RefreshControlPoints()
    {
        for (int i = 0; i < controlPoints.Count; i++)
        {
            if (!(controlPoints[i] == null))
            {
                BezierPath.ControlPoints[i] = controlPoints[i].position;
            }
        }
    }

    /// <summary>
    /// Sizes the spheres by the curve's length: 2% of the length, clamped to 0.05..4, with handles
    /// at 75% of that. Example: length 50 gives points 1.0 and handles 0.75; length 1000 clamps to
    /// 4 and 3.
    /// </summary>
    protected virtual void RefreshTransformScale()
    {
        if (BezierPath == null || !BezierPath.IsValid)
        {
            return;
        }
        float pointScale = BezierPath.CurveLength * 0.02f;
        if (pointScale > 4f)
        {
            pointScale = 4f;
        }
        else if (pointScale < 0.05f)
        {
            pointScale = 0.05f;
        }
        float handleScale = pointScale * 0.75f;
        for (int i = 0; i < controlPoints.Count; i++)
        {
            if (!(controlPoints[i] == null))
            {
                controlPoints[i].localScale = new Vector3(pointScale, pointScale, pointScale);
            }
        }
        for (int pointIndex = 0; pointIndex < controlPoints.Count; pointIndex++)
        {
            if (!(controlPoints[pointIndex] == null))
            {
                controlPoints[pointIndex].localScale = new Vector3(pointScale, pointScale, pointScale);
            }
        }
        for (int j = 0; j < handles.Count; j++)
        {
            if (!(handles[j] == null))
            {
                handles[j].localScale = new Vector3(handleScale, handleScale, handleScale);
            }
        }
    }

    /// <summary>
    /// The path is cleared when the step is 0.001 or less or when there are fewer than two points.
    /// Otherwise sphere positions are pushed into the path and the curve is rebuilt, with the first
    /// and last spheres' rotations as the end orientations. The spheres are rescaled afterwards so
    /// their size follows the new length.
    /// </summary>
    protected virtual void RefreshTrajectory()
    {
        if (BezierPath == null)
        {
            return;
        }
        if (controlPoints == null)
        {
            BezierPath.ClearConstructionParameters();
            return;
        }
        if (precision <= 0.001f)
        {
            BezierPath.ClearConstructionParameters();
            return;
        }
        if (controlPoints.Count >= 2)
        {
            RefreshControlPoints();
            RefreshHandles();
            BezierPath.SetConstructionParameters(precision, controlPoints[0].rotation, controlPoints[controlPoints.Count - 1].rotation);
            BezierPath.BuildCurve();
        }
        else
        {
            BezierPath.ClearConstructionParameters();
        }
        RefreshTransformScale();
    }
}
