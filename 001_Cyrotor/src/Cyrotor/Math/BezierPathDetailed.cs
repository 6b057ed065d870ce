#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Math
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;
  using UnityEngine;
  using Cyrotor;
  using Cyrotor.Serialization;

    /// <summary>
    /// This class represent a Bezier curve as defined in
    /// http://fr.wikipedia.org/wiki/Courbe_de_B%C3%A9zier
    /// </summary>
    [Serializable]
  public class BezierPathDetailed : IDisposable, ICloneable
  {
        /// <summary>
        /// Construct an instance of <see cref="BezierPathDetailed"/>
        /// </summary>
        public BezierPathDetailed()
        {
            this.ControlPoints = null;
            this.arcData = null;

            this.CurveLength = 0.0f;
            this.RequestedTimeFactor = 1.0f;
            // With this default step, a build produces about 10 sampled arcs plus the closing arc.
            this.PrecisionStep = 0.1f;
            this.InitialRotation = UnityEngine.Quaternion.identity;
            this.FinalRotation = UnityEngine.Quaternion.identity;
            this.TurnConstraint = null;
            this.PreviousPathLinkedArc = null;
        }

        #region Public kinematic properties

        /// <summary>
        /// Gets the current position control point of path.
        /// </summary>
        [XmlElement(Type = typeof(SerializableVector3), ElementName = "ControlPoint")]
        public List<SerializableVector3> ControlPoints
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the data of the arc that is the continuation of the previous path for this curve.
        /// </summary>
        [XmlElement(Type = typeof(BezierPathDetailed.ArcData), ElementName = "PreviousPathLinkedArc")]
        public ArcData PreviousPathLinkedArc
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the data that defined the strength and speed rules that are used to bound the speed of a muing this bezier curve when turning.
        /// </summary>
        [XmlElement(Type = typeof(TurnSpeedConstraint), ElementName = "TurnSpeedConstraint")]
        public TurnSpeedConstraint TurnConstraint
    {
      get;
      set;
    }

        /// <summary>
        /// Gets the or sets the curve initial rotation.
        /// </summary>
        [XmlElement("InitialRotation")]
        public SerializableQuaternion InitialRotation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the curve final rotation.
        /// </summary>
        [XmlElement("FinalRotation")]
        public SerializableQuaternion FinalRotation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of the step we use to decompose the curve(used to debug it)
        /// </summary>
        [XmlAttribute("PrecisionStep")]
        public float PrecisionStep
        {
            get;
            set;
        }
        #endregion

        #region Computed properties

        /// <summary>
        /// Gets the length of the curve.
        /// </summary>
        [XmlIgnore]
        public float CurveLength
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the factor that allow to adjust the sampling quality(to take account of the non-uniformity of speed magnitude)
        /// </summary>
        [XmlIgnore]
        public float RequestedTimeFactor
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets a flag that indicates wether or not the curve has been built and is ready to be sampled.
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets a flag that indicates wether or not the corrective modifiers are active
        /// </summary>
        [XmlIgnore]
        public bool ImproveCurveEnabled
        {
            get
            {
                return this.TurnConstraint != null;
            }
        }

        /// <summary>
        /// Gets a value that indicates wether we have enough construction parameters to initiate the path construction.
        /// </summary>
        [XmlIgnore]
        public virtual bool AreConstructionParametersValid 
        {
            get {
                // We need at least two points to create a segment.
                return this.ControlPoints != null && this.ControlPoints.Count >= 2;
            }
        }

        /// <summary>
        /// Gets a value that indicates wether or not we can build the curve.
        /// </summary>
        [XmlIgnore]
        public virtual bool CanBeBuilt
        {
            get
            {
                return this.AreConstructionParametersValid;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a new <see cref="BezierPathDetailed"/> instance, identical to the current instance.
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // MemberwiseClone copies TurnConstraint and PreviousPathLinkedArc as references, so
            // the clone shares them with the original. SetTurnSpeedConstraint on either instance
            // changes the shared object through Reset. The disposed flag is copied as well.
            BezierPathDetailed clone = (BezierPathDetailed)this.MemberwiseClone();

            // Deep copy of control points, so the clone instance can not affect the origin one.
            if(this.ControlPoints != null)
            {
                clone.ControlPoints = new List<SerializableVector3>(this.ControlPoints.Count);
                for (int i = 0; i < this.ControlPoints.Count; i++)
                {
                    // The element-wise copy gives the clone its own list, so adding or replacing
                    // points on one instance does not affect the other.
                    clone.ControlPoints.Add(this.ControlPoints[i]);
                }
            }

            // Deep copy of arcs data, so the clone instance can not affect the origin one.
            if (this.arcData != null)
            {
                clone.arcData = new List<ArcData>(this.arcData.Count);
                for (int i = 0; i < this.arcData.Count; i++)
                {
                    // ArcData.Clone gives a full copy because every ArcData member is a value
                    // type.
                    clone.arcData.Add((ArcData)this.arcData[i].Clone());
                }
            }

            return clone;
        }

        /// <summary>
        /// Translates every control points of the curve and recompute its shapes accordingly.
        /// </summary>
        /// <param name="offset">The translation offset vector.</param>
        public virtual void Translate(Vector3 offset)
        {
            // ControlPoints must not be null. Translation leaves lengths, directions and rotations
            // unchanged, so the arcs are moved in place instead of being rebuilt.
            for(int i = 0; i < this.ControlPoints.Count; i++)
            {
                this.ControlPoints[i] = this.ControlPoints[i] + offset;
            }

            if(this.arcData != null)
            {
                for (int i = 0; i < this.arcData.Count; i++)
                {
                    this.arcData[i].Position = this.arcData[i].Position + offset;
                }
            }
        }

        /// <summary>
        /// Modifies every control points of the curve to reflect its contents parallel to the XY plane and recompute its shapes accordingly.
        /// </summary>
        public virtual void MirrorX()
        {
            for (int i = 0; i < this.ControlPoints.Count; i++)
            {
                this.ControlPoints[i] = new SerializableVector3(- this.ControlPoints[i].X, this.ControlPoints[i].Y, this.ControlPoints[i].Z);
            }
            // Negating X reflects the points across the plane X = 0. Directions change, so the
            // arcs are rebuilt, but only if the curve was already built. An unbuilt curve just
            // keeps the new points.
            if(this.IsValid)
            {
              this.InitCurve();
              this.BuildCurve();
            }
        }

        /// <summary>
        /// Modifies every control points of the curve to reflect its contents parallel to the XZ plane and recompute its shapes accordingly.
        /// </summary>
        public virtual void MirrorY()
        {
            for (int i = 0; i < this.ControlPoints.Count; i++)
            {
                this.ControlPoints[i] = new SerializableVector3(this.ControlPoints[i].X, - this.ControlPoints[i].Y, this.ControlPoints[i].Z);
            }
            
            if(this.IsValid)
            {
              this.InitCurve();
              this.BuildCurve();
            }
        }

        /// <summary>
        /// Modifies every control points of the curve to reflect its contents parallel to the YZ plane and recompute its shapes accordingly.
        /// </summary>
        public virtual void MirrorZ()
        {
            for (int i = 0; i < this.ControlPoints.Count; i++)
            {
                this.ControlPoints[i] = new SerializableVector3(this.ControlPoints[i].X, this.ControlPoints[i].Y, - this.ControlPoints[i].Z);
            }

            if(this.IsValid)
            {
              this.InitCurve();
              this.BuildCurve();
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases the allocated ressources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion

        #region Construction methods
        /// <summary>
        /// Clear every parameters related to the build and sampling of the curve.
        /// </summary>
        public virtual void Clear()
        {
            // Control points, rotations and the turn constraint are kept, so the curve can be
            // rebuilt from the same parameters.
            if (this.arcData != null)
            {
                this.arcData.Clear();
                this.arcData = null;
            }

            this.CurveLength = 0.0f;
            this.RequestedTimeFactor = 1.0f;
            this.IsValid = false;
        }

        /// <summary>
        /// Sets the construction parameters of the curve.
        /// </summary>
        /// <param name="precisionStep">The precision step.</param>
        /// <param name="initialRotation">The initial rotation of the curve.</param>
        /// <param name="finalRotation">The final rotation of the curve.</param>
        public virtual void SetConstructionParameters(List<SerializableVector3> controlPoints, float precisionStep, SerializableQuaternion initialRotation, SerializableQuaternion finalRotation)
        {
          // Validation runs first, so a rejected step throws before ControlPoints is replaced.
          this.SetConstructionParameters(precisionStep, initialRotation, finalRotation);

          // The list is kept by reference, not copied, so later changes by the caller alter this
          // curve's points. Nothing is rebuilt until InitCurve and BuildCurve run.
          this.ControlPoints = controlPoints;
        }

      /// <summary>
      /// Sets the construction parameters of the curve that are not control points (used when we want to re-use previous control points)
      /// </summary>
      /// <param name="precisionStep">The precision step.</param>
      /// <param name="initialRotation">The initial rotation of the curve.</param>
      /// <param name="finalRotation">The final rotation of the curve.</param>
      public virtual void SetConstructionParameters(float precisionStep, SerializableQuaternion initialRotation, SerializableQuaternion finalRotation)
        {
          // BuildCurve samples about 1/precisionStep times, so this lower bound caps a build at
          // roughly 10000 arcs.
          if(precisionStep < 0.0001f)
          {
            throw new Diagnostics.Exception("The precision step value is too small.");
          }

          this.PrecisionStep = precisionStep;
          this.InitialRotation = initialRotation;
          this.FinalRotation = finalRotation;
        }

        /// <summary>
        /// Adds a control point to the control points segment and changes the final rotation.
        /// </summary>
        /// <param name="controlPoint">The control point.</param>
        /// <param name="finalRotation">The curve rotation at the last control point.</param>
        public virtual void AddControlPoint(Vector3 controlPoint, Quaternion finalRotation)
        {
            if (this.ControlPoints == null)
            {
                this.ControlPoints = new List<SerializableVector3>();
            }

            // Every added point raises the degree of the single Bezier curve and reshapes all of
            // it, and it doubles the cost of each sample. The curve is not rebuilt here.
            this.ControlPoints.Add(controlPoint);
            this.FinalRotation = finalRotation;
        }

        /// <summary>
        /// Initialize the construction of the curve.
        /// </summary>
        public virtual void InitCurve()
        {
            if (this.AreConstructionParametersValid == false)
            {
                throw new Diagnostics.Exception("Trying to initialize a path whose construction parameters are not valid. Control points count = {0}", this.ControlPoints.Count);
            }

            this.IsValid = false;
            // Clear drops the arcs, so the sampling methods report an unbuilt path until
            // BuildCurve runs.
            this.Clear();
        }

        /// <summary>
        /// Clears the curve construction parameters.
        /// </summary>
        public virtual void ClearConstructionParameters()
        {
            this.Clear();
        }

        /// <summary>
        ///  Sets the parameters that define the turn speed constraint.
        /// </summary>
        /// <param name="criticalAngle">The critical angle - i.e. the maximum allowed amount of turning related to the path previous arc.</param>
        /// <param name="criticalAngleSpeedFactor">The speed factor applied when reaching the maximum allowed turn.</param>
        public virtual void SetTurnSpeedConstraint(float criticalAngle, float criticalAngleSpeedFactor)
        {
            if(this.TurnConstraint != null)
            {
                this.TurnConstraint.Reset(criticalAngle, criticalAngleSpeedFactor);
            }
            else
            {
                this.TurnConstraint = new BezierPathDetailed.TurnSpeedConstraint(criticalAngle, criticalAngleSpeedFactor);
            }
        }

        /// <summary>
        /// Clears the turn speed constraint.
        /// </summary>
        public virtual void ClearTurnSpeedConstraint()
        {
            this.TurnConstraint = null;
        }

        /// <summary>
        /// Set the data of the arc that is the continuation of the previous path for this curve.
        /// </summary>
        /// <param name="linkedArc"></param>
        public virtual void SetPreviousPathLinkedArc(ArcData linkedArc)
        {
            if(linkedArc == null)
            {
                this.PreviousPathLinkedArc = null;
            }
            else
            {
             // The arc is stored as a copy, so later changes to the caller's arc do not affect
             // this curve. It is read only by BuildCurve, for the first arc's RelativeAngle.
             this.PreviousPathLinkedArc = linkedArc.Clone() as ArcData;
            }
        }

        /// <summary>
        /// Builds the curve.
        /// </summary>
        public virtual void BuildCurve()
        {
            // CanBeBuilt is virtual. On failure, the previous arcs and IsValid are left as they
            // were.
            if (this.CanBeBuilt == false)
            {
                Diagnostics.LogError("The curve needs at least 2 control points to be built.");
                return;
            }

            if (this.arcData == null)
            {
                // This is only a capacity hint. A 0.1 step gives 10 here, while the build adds
                // about 10 sampled arcs plus the closing arc.
                this.arcData = new List<ArcData>(Mathf.CeilToInt(1.0f / this.PrecisionStep));
            }
            else
            {
                this.arcData.Clear();
            }

            this.CurveLength = 0.0f;
            this.RequestedTimeFactor = 1.0f;

            Vector3 previousArcDirection = Vector3.forward;
            Vector3 currentUp = this.InitialRotation * Vector3.up;
            Vector3 finalUp = this.FinalRotation * Vector3.up;
            Vector3 previousUp = currentUp;
            Vector3 lastPoint = this.GetPointAtTime(0.0f);

            // Creates the arcs of the curve.
            for (float timeUnit = 0.0f; timeUnit < 1.0f; timeUnit += this.PrecisionStep)
            {      
                // Mathf.Min pins the end sample at time 1. If float accumulation of timeUnit
                // produces one extra pass, that pass yields a nearly zero-length arc instead of a
                // point past the curve end.
                Vector3 currentPoint = this.GetPointAtTime(Mathf.Min(1.0f, timeUnit + this.PrecisionStep));
                float curveArcLength = Vector3.Distance(currentPoint, lastPoint);
                float arcLength = 0.0f;

                // Arcs shorter than 0.0001 keep length 0 and inherit the previous direction, which
                // is Vector3.forward before any real arc. This keeps rotation continuous across
                // degenerate spans such as coinciding control points. GetLastArcWithPositiveLenght
                // uses the same threshold.
                if(curveArcLength > 0.0001f)
                {
                    // Compute the arc heading.
                    previousArcDirection = (currentPoint - lastPoint);
                    arcLength = curveArcLength;
                    
                    // Normalize the final heading vector
                    previousArcDirection = Vector3.Normalize(previousArcDirection);
                }

                // Create the new arc.
                ArcData newArc = new ArcData(this.arcData.Count, lastPoint, arcLength, this.CurveLength, previousArcDirection, previousUp);

                // Compute the angle between the current arc and the previous one.
                if (this.arcData.Count > 0)
                {
                    // RelativeAngle is in degrees, from 0 to 180. The first arc compares against
                    // the linked arc of the previous path, or keeps 0 if there is none.
                    ArcData previousAccumulatedLengthArc = this.arcData[this.arcData.Count - 1];
                    float angle = Vector3.Angle(previousAccumulatedLengthArc.Direction, previousArcDirection);
                    newArc.RelativeAngle = angle;
                }
                else if (this.PreviousPathLinkedArc != null)
                {
                    float angle = Vector3.Angle(this.PreviousPathLinkedArc.Direction, previousArcDirection);
                    newArc.RelativeAngle = angle;
                }

                // Accumulate the curve length.
                this.CurveLength += arcLength;

                // Add the new arc to the curve's arcs list.
                this.arcData.Add(newArc);
              
                // Apply the changes to current loop variables.
                lastPoint = currentPoint;
                
                // Vector3.Lerp clamps its factor to [0,1], so the overshoot on the last pass
                // yields finalUp. When the initial and final up vectors are opposite, the blend
                // passes near zero and world up is used instead of normalizing it.
                Vector3 modifiedFinalUp = Vector3.Lerp(currentUp, finalUp, timeUnit + this.PrecisionStep);
                if(modifiedFinalUp.sqrMagnitude > 0.0001f)
                {
                  previousUp = Vector3.Normalize(modifiedFinalUp);
                }
                else
                {
                  previousUp = Vector3.up;
                }
            }

            // The closing arc has length 0, sits at time 1 and has an AccumulatedLength equal to
            // CurveLength. It gives every real arc a successor for rotation blending, and it is
            // the arc used for distances at or past the end.
            ArcData closingArc = new ArcData(this.arcData.Count, this.GetPointAtTime(1.0f), 0.0f, this.CurveLength, previousArcDirection, previousUp);
            this.arcData.Add(closingArc);

            // Speed factors are computed only here. A turn constraint that is set or cleared after
            // a build takes effect only on the next BuildCurve.
            if (this.ImproveCurveEnabled)
            {
                this.ImproveCurve();
            }

            // IsValid is set only after ImproveCurve has run, once the arcs and any speed factors
            // are in place.
            this.IsValid = true;
        }
        #endregion

        #region Curve sampling
        
        /// <summary>
        /// Gives back the position and orientation of a point located on the curve given its local travelled distance.
        /// </summary>
        /// <param name="distance">The distance the point has travelled on the curve.</param>
        /// <param name="position">The position of the point.</param>
        /// <param name="rotation">The orientation of the point.</param>
        /// <returns><see cref="true"/> if the operation was sucessful; otherwise <see cref="false"/></returns>
        public virtual bool GetCurvePositionAndRotation(float distance, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return false;
            }

            // At or past the end, the point is extrapolated straight along the closing arc's
            // facing, so any overshoot keeps moving forward instead of stopping.
            if(distance >= this.CurveLength)
            {
                ArcData lastArcData = this.arcData[this.arcData.Count - 1];
                position = lastArcData.Position;
                rotation = lastArcData.Rotation;
                position = position + (rotation * Vector3.forward) * (distance - this.CurveLength);
            }
            else
            {
                // distance is rewritten by reference to the offset within the returned arc.
                int index = this.GetArcDataIndexByDistance(ref distance, null);
                if (index >= 0)
                {
                    ArcData previousArcData = this.arcData[index];
                    position = previousArcData.Position + previousArcData.Direction * distance;

                    if (previousArcData.Length != 0 && index < this.arcData.Count - 1)
                    {
                        // For example, an offset of 3 on an arc of length 4 blends 75% of the way
                        // toward the next arc's rotation.
                        float arcPercent = distance / previousArcData.Length;
                        ArcData nextArcData = this.arcData[index + 1];
                        rotation = Quaternion.Lerp(previousArcData.Rotation, nextArcData.Rotation, arcPercent);
                        return true;
                    }
                }
            }

            // The method returns true only when rotation could be blended. At or past the end,
            // false comes back with a usable extrapolated position and the closing arc's rotation.
            return false;
        }

        /// <summary>
        /// Gives back the position and orientation of a point located on the curve given its local travelled distance.
        /// The method returns back the arc closest to the position on the curve.
        /// The method should also be quite faster if the position is closer to the arc used to compute the closest position.
        /// </summary>
        /// <param name="distance">The distance the point has travelled on the curve.</param>
        /// <param name="referenceArc">An optional reference arc; it is used to find the closest closest position.</param>
        /// <param name="position">The position of the point.</param>
        /// <param name="rotation">The orientation of the point.</param>
        /// <returns><see cref="true"/> if the operation was sucessful; otherwise <see cref="false"/></returns>
        public virtual bool GetCurvePositionAndRotation(float distance, ref ArcData referenceArc, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return false;
            }

            if(distance >= this.CurveLength)
            {
                ArcData lastArcData = this.arcData[this.arcData.Count - 1];
                referenceArc = lastArcData;
                // The closing arc's AccumulatedLength equals CurveLength and its Direction is its
                // facing, so this gives the same extrapolation as the other overload.
                position = lastArcData.Position + lastArcData.Direction * (distance - lastArcData.AccumulatedLength);
                rotation = lastArcData.Rotation;
            }
            else
            {
                int index = this.GetArcDataIndexByDistance(ref distance, referenceArc);
                if (index >= 0)
                {
                    ArcData previousArcData = this.arcData[index];
                    // referenceArc is updated so that the next call with a nearby distance starts
                    // its walk from here.
                    referenceArc = previousArcData;
                    position = previousArcData.Position + previousArcData.Direction * distance;
                    if (previousArcData.Length != 0.0f && index < this.arcData.Count - 1)
                    {
                        float arcPercent = distance / previousArcData.Length;
                        ArcData nextArcData = this.arcData[index + 1];
                        rotation = Quaternion.Lerp(previousArcData.Rotation, nextArcData.Rotation, arcPercent);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the ArcData that corresponds to the closest position on the curve to the specified position. Can we return the corresponding position and orientation.
        /// Thanks to the optional reference arc, search duration is limited & the performance gets better when we call this method multiple times using the same curve.
        /// </summary>
        /// <param name="position">The reference position.</param>
        /// <param name="referenceArc">An optional reference arc. If specified, we'll start our search process from this arc.</param>
        /// <param name="projection">The projection of the position on the line, as define by the arcs composing the curve.If <see cref="null"/> is returned as the arc; the projection
        /// is equal to the passed in position.</param>
        /// <param name="projectionRotation">The corresponding position's rotation, as define by the arcs composing the curve.If <see cref="null"/> is returned as the arc; the projectionRotation
        /// is equal to <see cref="Quaternion.identity"/>.</param>
        /// <returns>The <see cref="ArcData"/> instance corresponding to the closest position on the curve to the specified position.If <see cref="null"/> is returned as the arc; the projection
        /// is equal to the passed in position.</returns>
        public ArcData GetPositionProjectionOnCurve(Vector3 position, ArcData referenceArc, out Vector3 projection, out Quaternion projectionRotation)
        {
            projection = position;
            projectionRotation = Quaternion.identity;

            // We consider the curve is a long line, so we estimate the position projection on each of them
            // Until we find that the distance between the two points is equal or almost to the length
            // of the arc.
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return null;
            }

            // Unlike the distance lookups, this search needs a starting arc and has no linear
            // fallback.
            if(referenceArc == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "We need a reference arc to compute a position projection");
                return null;
            }

            // Find the arc corresponding to the position.
            ArcData currentArc = referenceArc;
            ArcData targetArc = null;
            bool targetArcFound = false;

            // Remember the last tested arc index to prevent infinite loop which will happen
            // if we miss the arc by a sufficiently small distance for it not to be beneath the specified precision.
            int lastArcIndex = currentArc.Index;

            // Compute position dot the current arc direction.
            float projectionLocalCoordBasedOnCurrentArc = 0.0f;
            // The loop ends once an arc contains the projection, a curve end is reached, or the
            // walk would step back onto the arc it just left.
            while (!targetArcFound)
            {
                // Compute vector from arc start to position.
                Vector3 arcToPosition = position - currentArc.Position;

                // Project it on the arc to get the projection on the arc.
                projectionLocalCoordBasedOnCurrentArc = Vector3.Dot(currentArc.Direction, arcToPosition);
                // The range [0, Length) is half-open, so zero-length arcs, including the closing
                // one, are never picked here. They are reached only at the curve ends or through
                // the gap cases below.
                if (projectionLocalCoordBasedOnCurrentArc >= 0 && projectionLocalCoordBasedOnCurrentArc < currentArc.Length)
                {
                    projection = currentArc.Position + (currentArc.Direction * projectionLocalCoordBasedOnCurrentArc);
                    targetArcFound = true;
                    break;
                }
                else if (projectionLocalCoordBasedOnCurrentArc < 0)
                {
                    // We are behind the arc so we want to test the previous one.
                    int previousArcIndex = currentArc.Index - 1;
                    if (previousArcIndex >= 0)
                    {
                        // Stepping back to the arc just left means the point lies past the end of
                        // that arc but before the start of this one, as happens on the outside of
                        // a bend. The shared vertex, which is this arc's start, is taken.
                        if (previousArcIndex == lastArcIndex)
                        {
                            // We are missing the arc by an infinitesimal distance, so we accept it.
                            projectionLocalCoordBasedOnCurrentArc = 0;
                            projection = currentArc.Position + (currentArc.Direction * projectionLocalCoordBasedOnCurrentArc);
                            targetArcFound = true;
                        }
                        else
                        {
                            lastArcIndex = currentArc.Index;
                            currentArc = this.arcData[previousArcIndex];
                        }
                    }
                    else
                    {
                        // We reach the start of the curve; as a matter of fact, the position's projection is not on the curve,
                        // so in any case we accept the back projection.
                        currentArc = this.arcData[0];
                        targetArcFound = true;
                    }
                }
                else
                {
                    // We are in front the arc so we want to test the next one.
                    int nextArcIndex = currentArc.Index + 1;
                    if (nextArcIndex < this.arcData.Count)
                    {
                        // This is the same gap case seen from the other side. The next arc's start
                        // equals this arc's end, so the projection lands on the shared vertex.
                        if (nextArcIndex == lastArcIndex)
                        {
                            // We are missing the arc by an infinitesimal distance, so we accept it.
                            currentArc = this.arcData[nextArcIndex];
                            projectionLocalCoordBasedOnCurrentArc = 0;
                            targetArcFound = true;
                        }
                        else
                        {
                            lastArcIndex = currentArc.Index;
                            currentArc = this.arcData[nextArcIndex];
                        }
                    }
                    else
                    {
                        // We reach the last arc of the curve; as a matter of fact, the position's projection is not on the curve,
                        // so in any case we accept the forward projection.
                        currentArc = this.arcData[this.arcData.Count - 1];
                        targetArcFound = true;
                    }
                }
            }

            if (targetArcFound)
            {
                // We set the resulting arc from the outside referenceArc. If no arc is found, then we will return null.
                targetArc = currentArc;

                // Only the first-arc case can leave a negative coordinate, and clamping puts the
                // projection on the curve start. Past the end the coordinate stays positive, so
                // the projection extends along the closing arc's direction beyond the last point.
                if (projectionLocalCoordBasedOnCurrentArc < 0)
                {
                    projectionLocalCoordBasedOnCurrentArc = 0;
                }

                projection = targetArc.Position + (targetArc.Direction * projectionLocalCoordBasedOnCurrentArc);

                // Rotation is blended only on an arc that has length and a successor. Otherwise
                // projectionRotation stays identity, which includes the closing arc.
                if (targetArc.Length != 0 && targetArc.Index < this.arcData.Count - 1)
                {
                    float arcPercent = projectionLocalCoordBasedOnCurrentArc / targetArc.Length;
                    ArcData nextArcData = this.arcData[targetArc.Index + 1];
                    projectionRotation = Quaternion.Lerp(targetArc.Rotation, nextArcData.Rotation, arcPercent);
                }
            }

            return targetArc;
        }

        /// <summary>
        /// Gets the number of arcs contained in the path.
        /// </summary>
        /// <returns>The number of arcs contained in the path.</returns>
        public virtual int GetArcsCount()
        {
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return 0;
            }

            // The count includes the zero-length closing arc, so a built curve always has at least
            // two arcs.
            return this.arcData.Count;
        }

        /// <summary>
        /// Gets the data of the arc that corresponds to a specified distance travelled on the path.
        /// </summary>
        /// <param name="distance">The distance travelled on the path.</param>
        /// <param name="referenceArc">An optional reference arc. If specified, we'll start our search process from this arc.</param>
        /// <returns>null if no arc is found; otherwise, the data of the arc that corresponds to the specified distance travelled on the path.</returns>
        public virtual ArcData GetArcByDistance(float distance, ArcData referenceArc)
        {
            // The local offset written back to distance is discarded and only the arc is returned.
            // A distance at or past the end gives the closing arc.
            int arcIndex = this.GetArcDataIndexByDistance(ref distance, referenceArc);
            
            return this.GetArcByIndex(arcIndex);
        }

        /// <summary>
        /// Gets the last arc data of the path that has a sufficient length to be used.
        /// </summary>
        /// <returns><see langword="null"/> if no arc is found; otherwise,the data of the last arc containted in this path.</returns>
        public virtual ArcData GetLastArcWithPositiveLenght()
        {
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return null;
            }

            for(int i = this.arcData.Count - 1; i >= 0; i--)
            {
              // This uses the same 0.0001 threshold as BuildCurve, so the closing arc and every
              // degenerate arc are skipped.
              if(this.arcData[i].Length >= 0.0001f)
              {
                return this.arcData[i];
              }
            }

            return null;
        }

        /// <summary>
        /// Gets the data of the arc that have been caracterised by its index.
        /// </summary>
        /// <param name="arcIndex">The index of the arc we want data.</param>
        /// <returns>null if no arc is found;otherwise the data of the arc that have been caracterised by its index.</returns>
        public virtual ArcData GetArcByIndex(int arcIndex)
        {
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to get data from a path that has not been built.");
                return null;
            }

            if (arcIndex >= 0 && arcIndex < this.arcData.Count)
            {
                return this.arcData[arcIndex];
            }

            return null;
        }
        
        /// <summary>
        /// Returns the position on the curve corresponding to a relative time.
        /// </summary>
        /// <param name="localPercent">The relative time since the start of the curve.</param>
        public Vector3 GetPointAtTime(float localPercent)
        {
            // localPercent is the Bezier parameter from 0 to 1, not a share of the length. Equal
            // steps give unevenly spaced points, which is why distance sampling goes through the
            // arcs. At least one control point is required.
            return this.GetBezierPoint(this.ControlPoints.Count - 1, 0, localPercent);
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// Releases allocated resources, and optionally free managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources;
        /// <see langword="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Only the managed path releases anything or sets disposed, so Dispose(false) has no
            // effect.
            if (disposing)
            {
                if (this.ControlPoints != null)
                {
                    this.ControlPoints.Clear();
                    this.ControlPoints = null;
                }
                this.TurnConstraint = null;
                this.PreviousPathLinkedArc = null;
                if(this.arcData != null)
                {
                    this.arcData.Clear();
                    this.arcData = null;
                }

                // Signals that this instance has been disposed.
                this.disposed = true;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Evaluates the single Bezier curve with De Casteljau's scheme. lastIndex is the degree of
        /// the sub-curve and currentIndex is its first control point, so the call from
        /// GetPointAtTime covers every point. Each level blends two neighbouring lower-degree
        /// points, which costs 2^lastIndex control point reads per sample. For three points at time
        /// 0.5 the result is 0.25*P0 + 0.5*P1 + 0.25*P2.
        /// </summary>
        private Vector3 GetBezierPoint(int lastIndex, int currentIndex, float time)
        {
            if (lastIndex == 0)
            {
                return this.ControlPoints[currentIndex];
            }
            else
            {
                Vector3 firstPoint = this.GetBezierPoint(lastIndex - 1, currentIndex, time);
                Vector3 secondPoint = this.GetBezierPoint(lastIndex - 1, currentIndex + 1, time);
                return new Vector3((1 - time) * firstPoint.x + time * secondPoint.x, (1 - time) * firstPoint.y + time * secondPoint.y, (1 - time) * firstPoint.z + time * secondPoint.z);
            }
        }

        private void ImproveCurve()
        {
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to improve a path that has not been built.");
                return;
            }

            // TurnConstraint is read without a null check. The only caller is BuildCurve, which
            // guards the call with ImproveCurveEnabled.
            float critialAngle = this.TurnConstraint.CriticalAngle;
            float speedFactor = 1.0f - this.TurnConstraint.CriticalAngleSpeedFactor;

            // Compute every arcs speed factor in order to control the overall speed trough 
            // the periods in which the plane has high turn values.
            float processedCurveLength = 0.0f;
            for (int i = 0; i < this.arcData.Count; i++)
            {
                ArcData currentArc = this.arcData[i];
                // CurveLength must be non-zero here. A curve whose arcs are all shorter than
                // 0.0001 has a CurveLength of 0 and gives 0/0.
                float indexPercent = currentArc.Length / this.CurveLength;

                float turnFactor = 0.0f;

                // speedFactor above is the largest allowed reduction, so SpeedFactor never drops
                // below CriticalAngleSpeedFactor. With CriticalAngle 90 and
                // CriticalAngleSpeedFactor 0.25, an arc turning 30 degrees loses 30/90 = 0.333,
                // and any turn of 67.5 degrees or more is capped at 0.75. CriticalAngle must be
                // non-zero, and CriticalAngleSpeedFactor must stay above 0 so the division below
                // never gets a zero SpeedFactor.
                turnFactor = Mathf.Max(turnFactor, Mathf.Clamp(currentArc.RelativeAngle / critialAngle, 0.0f, speedFactor));
                // The subtraction starts from the 1.0 set by the ArcData constructor. BuildCurve
                // creates fresh arcs on every build, so reductions do not pile up across rebuilds.
                currentArc.SpeedFactor -= turnFactor;

                // RequestedTimeFactor grows by each arc's share of the length times (1/SpeedFactor
                // - 1), which is the extra time that arc takes at reduced speed. An arc holding
                // 20% of the length at SpeedFactor 0.5 adds 0.2 * (2 - 1) = 0.2, so the factor
                // becomes 1.2 if no other arc is slowed.
                this.RequestedTimeFactor += ((indexPercent / currentArc.SpeedFactor) - indexPercent);
                processedCurveLength += currentArc.Length;
            }
        }

        /// <summary>
        /// Gets the <see cref="ArcData"/> instance that correspond to the closest position on the curve to the specified quantity of travelled distance on the curve.
        /// </summary>
        /// <param name="distance">The quantity of travelled distance on the curve.</param>
        /// <param name="referenceArc">An optional reference arc. If specified, we'll start our search process from this arc.</param>
        /// <returns>null if no arc is found;otherwise an integer represening the index of the ArcData instance that correspond to the closest position on the curve 
        /// to the specified quantity of travelled distance on the curve. if no index is found, then -1 is returned.</returns>
        private int GetArcDataIndexByDistance(ref float distance, ArcData referenceArc)
        {
            if (this.arcData == null)
            {
                Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "Trying to improve a path that has not been built.");
                return -1;
            }

            // If we ask more space than contained into the curve, then we want to stop.
            if (distance >= this.CurveLength)
            {
                // Count - 1 is the closing arc. distance is not converted to a local offset in
                // this case.
                return this.arcData.Count - 1;
            }

            if (referenceArc == null)
            {
                // No reference arc, we'll go trough the arc linearly starting from the first one until we find the component that composed the curve target position.
                float accumulatedDistance = 0.0f;
                // Zero-length arcs never raise accumulatedDistance, so they never match and are
                // skipped. A negative distance matches arc 0 and stays negative after conversion.
                for (int i = 0; i < this.arcData.Count; i++)
                {
                    accumulatedDistance += this.arcData[i].Length;
                    if (distance < accumulatedDistance)
                    {
                        // We found the right component of the curve; now we convert the specified 
                        // distance parameter so it reflect the relative distance travelled on it.
                        distance = distance - (accumulatedDistance - this.arcData[i].Length);
                        return i;
                    }
                }
            }
            else
            {
                // We have a reference arc. Find the arc corresponding to the position, we use the reference to find it faster.
                bool targetArcFound = false;
                ArcData currentArc = referenceArc;
                // The walk moves one neighbour at a time, so its cost grows with how far distance
                // lies from referenceArc. Neighbours are fetched by Index from this.arcData, so
                // referenceArc is expected to come from this curve's current arcs. Zero-length
                // arcs have an empty range and are stepped over.
                while (!targetArcFound)
                {
                    // Test if the form's target position is inside the curve component that we are examining.
                    if (distance >= currentArc.AccumulatedLength && distance < (currentArc.AccumulatedLength + currentArc.Length))
                    {
                        // We found the right component; we'll restrict our curve sampling search to this component.
                        targetArcFound = true;
                        break;
                    }
                    else if (distance < currentArc.AccumulatedLength)
                    {
                        // We are behind the arc so we want to test the previous one.
                        int previousArcIndex = currentArc.Index - 1;
                        if (previousArcIndex >= 0)
                        {
                            currentArc = this.arcData[previousArcIndex];
                        }
                        else
                        {
                            // We reach the start of the curve; as a matter of fact, the position's projection is not on the curve,
                            // so in any case we accept the back projection.
                            currentArc = this.arcData[0];
                            // distance is negative here, so it becomes a negative offset on arc 0,
                            // which places the point behind the curve start.
                            targetArcFound = true;
                            break;
                        }
                    }
                    else
                    {
                        // We are in front the arc so we want to test the next one.
                        int nextArcIndex = currentArc.Index + 1;
                        if (nextArcIndex < this.arcData.Count)
                        {
                            currentArc = this.arcData[nextArcIndex];
                        }
                        else
                        {
                            // We are at the end of the curve; as a matter of fact, the position is beyond the curve.
                            // so in any case, we return the end of the curve as the result.
                            currentArc = this.arcData[this.arcData.Count - 1];
                            targetArcFound = true;
                            break;
                        }
                    }
                }

                if(targetArcFound)
                {
                  // Now we convert the specified distance parameter so it reflect the relative distance travelled on it.
                  distance = distance - currentArc.AccumulatedLength;
                  return currentArc.Index;
                }
            }

            return this.arcData.Count - 1;
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Represents the geometric data of one of the arcs of the curve.
        /// </summary>
        [Serializable]
        public class ArcData : ICloneable
        {
            /// <summary>
            /// Creates a new instance of <see cref="ArcData"/>.
            /// </summary>
            public ArcData()
            {
            }

            /// <summary>
            /// Creates a new instance of <see cref="ArcData"/>.
            /// </summary>
            /// <param name="index">The arc index in the composition of the curve.</param>
            /// <param name="position">The arc position.</param>
            /// <param name="length">The length of the arc.</param>
            /// <param name="accumulatedLength">The summation of the length of all the previous arcs.</param>
            /// <param name="direction">The arc direction vector.</param>
            /// <param name="up">The arc rotation up vector.</param>
            public ArcData(int index, Vector3 position, float length, float accumulatedLength, Vector3 direction, Vector3 up)
            {
                this.Index = index;
                this.Position = position;
                this.Length = length;
                this.AccumulatedLength = accumulatedLength;
                // LookRotation needs a non-zero direction. BuildCurve always passes one, either
                // Vector3.forward or a normalized arc heading.
                if(direction.sqrMagnitude > Mathf.Epsilon)
                {
                    this.Rotation = Quaternion.LookRotation(direction, up);
                }
                else
                {
                    this.Rotation = Quaternion.identity;
                }
                this.RelativeAngle = 0.0f;
                this.SpeedFactor = 1.0f;
            }

            /// <summary>
            /// Gets or sets the arc index from the collection of arcs that define the curve.
            /// </summary>
            [XmlAttribute("Index")]
            public int Index
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the arc position.
            /// </summary>
            [XmlElement(Type = typeof(Vector3), ElementName = "Position")]
            public Vector3 Position
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the length of the arc.
            /// </summary>
            [XmlAttribute("Length")]
            public float Length
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the summation of the length of all the previous arcs.
            /// </summary>
            [XmlAttribute("AccumulatedLength")]
            public float AccumulatedLength
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the angle between the previous path's arc and the current arc, in degrees.
            /// </summary>
            [XmlAttribute("RelativeAngle")]
            public float RelativeAngle
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the arc's speed modifier.
            /// </summary>
            [XmlAttribute("SpeedFactor")]
            public float SpeedFactor
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the arc's rotation.
            /// </summary>
            [XmlElement(Type = typeof(Quaternion), ElementName = "Rotation")]
            public Quaternion Rotation
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the arc's direction.
            /// </summary>
            [XmlIgnore]
            public Vector3 Direction
            {
                get
                {
                    // Direction is derived from Rotation, so it is unit length and only Rotation
                    // needs to be serialized.
                    return this.Rotation * Vector3.forward;
                }
            }

            /// <summary>
            /// Clone the current instance.
            /// </summary>
            /// <returns>The cloned instance.</returns>
            public object Clone()
            {
                // A memberwise copy is complete because all fields are int, float, Vector3 or
                // Quaternion.
                ArcData clone = (ArcData)this.MemberwiseClone();
                return clone;
            }
        }

        /// <summary>
        /// Represents data that allow to constrain a mobile speed following the turn it is taking on the path.
        /// </summary>
        public class TurnSpeedConstraint
        {
            /// <summary>
            /// Creates a new instance of <see cref="TurnSpeedConstraint"/>.
            /// </summary>
            public TurnSpeedConstraint()
            {
            }

            /// <summary>
            /// Creates a new instance of <see cref="TurnSpeedConstraint"/>, initialized with the specified data.
            /// </summary>
            /// <param name="criticalAngle">The critical angle - i.e. the maximum allowed amount of turning related to the path previous arc.</param>
            /// <param name="speedFactor">The speed factor applied when reaching the maximum allowed turn.</param>
            public TurnSpeedConstraint(float criticalAngle, float speedFactor)
            {
              this.Reset(criticalAngle, speedFactor);
            }

            /// <summary>
            /// Gets the critical angle - i.e. the maximum allowed amount of turning related to the path previous arc.
            /// </summary>
            [XmlAttribute("CriticalAngle")]
            public float CriticalAngle
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the speed factor applied at the maximum allowed turn value.
            /// </summary>
            [XmlAttribute("CriticalAngleSpeedFactor")]
            public float CriticalAngleSpeedFactor
            {
                get;
                set;
            }

            /// <summary>
            /// Fully resets the constraint.
            /// </summary>
            /// <param name="criticalAngle">The critical angle - i.e. the maximum allowed amount of turning related to the path previous arc.</param>
            /// <param name="speedFactor">The speed factor applied when reaching the maximum allowed turn.</param>
            public void Reset(float criticalAngle, float speedFactor)
            {
                this.CriticalAngle = criticalAngle;
                this.CriticalAngleSpeedFactor = speedFactor;
            }
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Contains the collection of geometric data that describe each arc of the curve; arcs are connected together to create the curve.
        /// </summary>
        [XmlIgnore]
        protected List<ArcData> arcData;

        /// <summary>
        /// A flag indicating whether or not this instance have been disposed.
        /// </summary>
        [XmlIgnore]
        protected bool disposed;
        
        #endregion

    }
}
