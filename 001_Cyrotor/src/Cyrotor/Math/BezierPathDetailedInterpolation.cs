using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using UnityEngine;


namespace Cyrotor.Math
{
	/// <summary>
	/// This is a cubic bezier curve whose control points that we receive are only used to interpolate a complete
	/// cubic bspline, which is the curve path that we use internally to move things around. We compute the
	/// corresponding control points for that bspline (called "refined control points") and then split the original
	/// curve control points into smaller curves of 4 control points each. This makes the built-in behavior match the
	/// control points that we provide, but the downside is that we may have simplified the handles that the bezier
	/// needs to produce refined curves.
	/// </summary>
	[Serializable]
	public class BezierPathDetailedInterpolation : BezierPathDetailed
	{
		/// <summary>
		/// The default tangent scale puts each handle 0.4 of the adjacent segment length from its
		/// control point. For example, a handle on a 10-unit segment sits 4 units out.
		/// </summary>
		public BezierPathDetailedInterpolation() : this(0.4f) { }
		public BezierPathDetailedInterpolation(float scale) 
		: base() 
		{
			RefinedControlPoints = null;
			RefinedControlPointsTangentScale = scale;
		}


		[XmlAttribute(AttributeName = "RefinedControlPointsTangentScale")]
		public float RefinedControlPointsTangentScale { get; set; }

		[XmlIgnore]
		public List<SerializableVector3> RefinedControlPoints { get; private set; }

		/// <summary>
		/// These are the calculated handles for the refined control points, used only for the interpolation.
		/// </summary>
		[XmlElement(Type = typeof(SerializableVector3), ElementName = "Handles")]
		public List<SerializableVector3> Handles { get; set; }

		[XmlIgnore]
		public BezierPathDetailed[] SubCurves { get; private set; }

		[XmlIgnore]
		public override bool CanBeBuilt
		{
			get
			{
				//Basically, we can build a path if :
				//-its construction parameters are valid.
				//-the refined control points and the sub curves exist.
				if (!base.CanBeBuilt)
				{
					return false;
				}

				return (RefinedControlPoints != null) && (SubCurves != null);
			}
		}

		public override void AddControlPoint(Vector3 controlPoint, Quaternion finalRotation)
		{
			if(ControlPoints == null)
			{
				ControlPoints = new List<SerializableVector3>();
			}

            FinalRotation = finalRotation;
            if (ControlPoints.Count>=1)
            {
				int previousCPIndex = ControlPoints.Count - 1;
				ControlPoints.Add(controlPoint);
				// Going from one point to two, or having no handles yet, rebuilds the whole list.
				// Each later point appends exactly two handles, which keeps the count at 2n-2 for
				// n points, so CreateRefinedControlPoints keeps them instead of recreating them.
				if (previousCPIndex == 0 || Handles == null)
				{
					//special situation, due to the initial conditions, remake the complete Handles list again. 
					CreateHandles();
				}
				else
				{
					// The old end point becomes an interior point. Its existing last handle stays
					// as its incoming handle, and the new outgoing handle is that handle reflected
					// through the point, so the tangent stays continuous across the joint.
					// Example: point (0,0,0) with last handle (0,0,-2) gives (0,0,2).
					Vector3 lastHandle = Handles[Handles.Count - 1];
					Vector3 previousCP = ControlPoints[previousCPIndex];
					Vector3 vTemp = previousCP - lastHandle;
					Vector3 normTemp = vTemp.normalized;

					Vector3 calc = previousCP + normTemp * vTemp.magnitude;
					Handles.Add(calc);

					// The new end point gets a single incoming handle behind it along
					// FinalRotation's forward, at scale times the new segment length. This is why
					// FinalRotation is assigned before this branch.
					vTemp = FinalRotation * Vector3.forward * Vector3.Distance(controlPoint, previousCP);
					calc = controlPoint - RefinedControlPointsTangentScale * vTemp;
					Handles.Add(calc);
				}
            }
			else
			{
				//this is first control point, we dont need handles.
				ControlPoints.Add(controlPoint);
			}
		}

		public override object Clone()
		{
			// Lists and the sub curve array are new instances and each sub curve is cloned, so
			// changing the clone's lists or sub curves leaves this path unchanged.
			BezierPathDetailedInterpolation output = (BezierPathDetailedInterpolation)base.Clone();

			if (Handles != null)
			{
				output.Handles = new List<SerializableVector3>(Handles.Count);
				for (int i = 0; i < Handles.Count; i++)
					output.Handles.Add(Handles[i]);
			}

            if (RefinedControlPoints != null)
            {
                output.RefinedControlPoints = new List<SerializableVector3>(RefinedControlPoints.Count);
                for (int i = 0; i < RefinedControlPoints.Count; i++)
                    output.RefinedControlPoints.Add(RefinedControlPoints[i]);
            }

            if (SubCurves != null)
            {
                output.SubCurves = new BezierPathDetailed[SubCurves.Length];
                for (int i = 0; i < SubCurves.Length; i++)
                    output.SubCurves[i] = (BezierPathDetailed)SubCurves[i].Clone();
            }

			return output;
		}

		public override void Translate(Vector3 offset)
		{
			// Handles, refined points and built sub curves all shift together, so an already built
			// path stays consistent without calling BuildCurve again.
			base.Translate(offset);
			if (Handles != null)
			{
				for (int i = 0; i < Handles.Count; i++)
					Handles[i] = Handles[i] + offset;
			}

			if (RefinedControlPoints != null)
			{
				for (int i = 0; i < RefinedControlPoints.Count; i++)
					RefinedControlPoints[i] = RefinedControlPoints[i] + offset;
			}

			if (SubCurves != null)
			{
				for (int i = 0; i < SubCurves.Length; i++)
					SubCurves[i].Translate(offset);
			}
		}

		public override void MirrorX()
		{
			if (Handles != null)
			{
				for (int i = 0; i < Handles.Count; i++)
					Handles[i] = new SerializableVector3(-Handles[i].X, Handles[i].Y, Handles[i].Z);
			}

			base.MirrorX();
		}

		public override void MirrorY()
		{
			if (Handles != null)
			{
				for (int i = 0; i < Handles.Count; i++)
					Handles[i] = new SerializableVector3(Handles[i].X, -Handles[i].Y, Handles[i].Z);
			}

			base.MirrorY();
		}

		public override void MirrorZ()
		{
			if (Handles != null)
			{
				for (int i = 0; i < Handles.Count; i++)
					Handles[i] = new SerializableVector3(Handles[i].X, Handles[i].Y, -Handles[i].Z);
			}

			base.MirrorZ();
		}

		public override void Clear()
		{
			base.Clear();

			// With sub curves dropped, CanBeBuilt stays false until BuildCurve recreates them.
			if (SubCurves != null)
			{
				for (int i = 0; i < SubCurves.Length; i++)
				{
					SubCurves[i].Dispose();
					SubCurves[i] = null;
				}
				SubCurves = null;
			}
		}

		public override void SetTurnSpeedConstraint(float criticalAngle, float criticalAngleSpeedFactor)
		{
			base.SetTurnSpeedConstraint(criticalAngle, criticalAngleSpeedFactor);
			// Only sub curves that already exist are updated here. InitSubCurves applies the
			// stored constraint to sub curves created later.
			if (SubCurves != null)
			{
				for (int i = 0; i < SubCurves.Length; i++)
				{
					SubCurves[i].SetTurnSpeedConstraint(criticalAngle, criticalAngleSpeedFactor);
				}
			}
		}


        public override void ClearTurnSpeedConstraint()
        {
            base.ClearTurnSpeedConstraint();
            if (SubCurves != null)
            {
                for (int i = 0; i < SubCurves.Length; i++)
                {
                    SubCurves[i].ClearTurnSpeedConstraint();
                }
            }
        }

		public override void ClearConstructionParameters()
		{
			// Null refined control points make CanBeBuilt false until BuildCurve runs again.
			RefinedControlPoints = null;
			base.ClearConstructionParameters();
		}

		/// <summary>
		/// First create refined control points, then create all the sub curves.
		/// </summary>
		public override void BuildCurve()
		{
			// Refined points and sub curves are created before the CanBeBuilt check, because that
			// check requires both to exist.
			if (ControlPoints == null || ControlPoints.Count < 2)
			{
				Diagnostics.LogError("Cannot build a path whose construction parameters have not been initialized.");
				return;
			}
			CreateRefinedControlPoints();
			InitSubCurves();

			if (!CanBeBuilt)
			{
				Diagnostics.LogError("Cannot build a path whose construction parameters have not been initialized.");
				return;
			}
			CurveLength = 0.0f;
			RequestedTimeFactor = 1;

			for(int i=0; i<SubCurves.Length; ++i)
			{
				// The link to the previous sub curve's last arc must be set before this sub curve
				// is built.
				if(i>0)
				{	
					BezierPathDetailed.ArcData previousArcLink = SubCurves[i-1].GetArcByIndex(SubCurves[i-1].GetArcsCount()-1);
					SubCurves[i].SetPreviousPathLinkedArc(previousArcLink);
				}

				SubCurves[i].BuildCurve();
				
				if(i>0)
				{
					// ArcData is compared with null elsewhere, so it is a reference type. This
					// write therefore changes the arc held by the previous sub curve, making the
					// orientation match at the joint.
					BezierPathDetailed.ArcData arcToUpdate = SubCurves[i-1].GetArcByIndex(SubCurves[i-1].GetArcsCount()-1);
					arcToUpdate.Rotation = SubCurves[i].GetArcByIndex(0).Rotation;
				}
				CurveLength += SubCurves[i].CurveLength;
			}

			if(ImproveCurveEnabled)
			{
				RequestedTimeFactor = 0;
				for(int i=0; i<SubCurves.Length; ++i)
				{
					// This is a length-weighted average. Lengths 30 and 10 with factors 1.2 and
					// 0.8 give 1.2*0.75 + 0.8*0.25 = 1.1.
					float weightSubCurve = SubCurves[i].CurveLength/CurveLength;
					RequestedTimeFactor += SubCurves[i].RequestedTimeFactor*weightSubCurve;
				}
			}
			else
			{
				RequestedTimeFactor = 1;
			}
			
			IsValid = true;
		}

        public float GetAccumulatedDistanceUntilSubCurve(int subCurveIndex)
        {
            // Sums the lengths of the sub curves before the index. An index at or past the end, or
            // a negative one, returns the full length.
            float subCurveArLength = 0.0f;
            for (int i = 0; i < SubCurves.Length; i++)
            {
                if (i == subCurveIndex)
                    break;

                subCurveArLength += SubCurves[i].CurveLength;
            }

            return subCurveArLength;
        }

		public override bool GetCurvePositionAndRotation(float distance, out Vector3 position, out Quaternion rotation)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			//reconstruct the complete curve. Determine in which curve is included the distance, 
			float accumulatedDistance = 0.0f;
			// Using <= sends a distance exactly on a joint to the end of the earlier sub curve.
			// Past the total, the local distance is the last length plus the overshoot: total 100,
			// last length 20 and distance 100.0005 give 20.0005.
			for (int i = 0; i < SubCurves.Length; i++)
			{
				if (distance <= accumulatedDistance + SubCurves[i].CurveLength)
				{
					return SubCurves[i].GetCurvePositionAndRotation(distance - accumulatedDistance, out position, out rotation);
				}
				accumulatedDistance += SubCurves[i].CurveLength;
			}

			//117 #291 
			//CrossroadBase::RegenerateRoad->FlowManager::UpdateControlPointsHandles->BezierPathDetailedInterpolation::CreateRefinedControlPoints generates slightly 
			//different RefinedControlPoints. So, in certain cases, distance may be slightly superior to total curve length.
			//error is < 0.001, so nothing really bad will happen, we just mayhave to re-call to have correct result
			return SubCurves[SubCurves.Length - 1].GetCurvePositionAndRotation(distance - accumulatedDistance + SubCurves[SubCurves.Length - 1].CurveLength, out position, out rotation);
		}

		public override bool GetCurvePositionAndRotation(float distance, ref BezierPathDetailed.ArcData referenceArc, out Vector3 position, out Quaternion rotation)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			//reconstruct the complete curve. Determine in which curve is included the distance, 
			float accumulatedDistance = 0.0f;
			for (int i = 0; i < SubCurves.Length; i++)
			{
				if (distance <= accumulatedDistance + SubCurves[i].CurveLength)
				{
					return SubCurves[i].GetCurvePositionAndRotation(distance - accumulatedDistance, ref referenceArc, out position, out rotation);
				}
				accumulatedDistance += SubCurves[i].CurveLength;
			}

			//117 #291 
			//CrossroadBase::RegenerateRoad->FlowManager::UpdateControlPointsHandles->BezierPathDetailedInterpolation::CreateRefinedControlPoints generates slightly 
			//different RefinedControlPoints. So, in certain cases, distance may be slightly superior to total curve length.
			//error is < 0.001, so nothing really bad will happen, we just mayhave to re-call to have correct result
			return SubCurves[SubCurves.Length - 1].GetCurvePositionAndRotation(distance - accumulatedDistance + SubCurves[SubCurves.Length - 1].CurveLength, ref referenceArc, out position, out rotation);
		}

		public override int GetArcsCount()
		{
			int arcsCount = 0;
			for (int i = 0; i < SubCurves.Length; i++)
			{
				arcsCount += SubCurves[i].GetArcsCount();
			}

			return arcsCount;
		}

		public override BezierPathDetailed.ArcData GetLastArcWithPositiveLenght()
		{
			// Searches from the last sub curve backward, so trailing zero-length arcs of later sub
			// curves are skipped.
			for (int i = SubCurves.Length - 1; i >= 0; i--)
			{
				BezierPathDetailed.ArcData result = SubCurves[i].GetLastArcWithPositiveLenght();
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		public override BezierPathDetailed.ArcData GetArcByIndex(int arcIndex)
		{
			// The index is global across sub curves. Each sub curve is asked with the remaining
			// index, and a null answer subtracts its arc count: with counts 5 and 7, index 8 asks
			// the second sub curve for index 3.
			for (int i = 0; i < SubCurves.Length; i++)
			{
				BezierPathDetailed.ArcData result = SubCurves[i].GetArcByIndex(arcIndex);
				if (result != null)
				{
					return result;
				}
				arcIndex -= SubCurves[i].GetArcsCount();
			}
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;

			// The base is disposed first. Refined points and sub curves are released only when
			// disposing is set.
			base.Dispose(disposing);

			if (disposing)
			{
				if (RefinedControlPoints != null)
				{
					RefinedControlPoints.Clear();
					RefinedControlPoints = null;
				}

				if (SubCurves != null)
				{
					for (int i = 0; i < SubCurves.Length; i++)
					{
						SubCurves[i].Dispose();
						SubCurves[i] = null;
					}
					SubCurves = null;
				}
			}
		}

		/// <summary>
		/// Initialize the handles used to create a bspline from the provided control points.
		/// These handles are an hint to provide a very even curve, which inherits the curvatures 
		/// provided by our control points.
		/// </summary>
		private void CreateHandles()
		{
			//nbOfHandles = 6 for four cp, 2xnumberOfCP-2
			int nbOfHandles = (ControlPoints.Count - 2) * 2 + 2;
			// Layout is one outgoing handle for the first point, an incoming and outgoing pair per
			// interior point, and one incoming handle for the last point. Four points give 6
			// handles. At least two control points are needed, since the first point reads the
			// next one.
			if (Handles == null)
			{
				Handles = new List<SerializableVector3>(nbOfHandles);
			}
			else
			{
				Handles.Clear();
			}

			for (int i = 0; i < ControlPoints.Count; i++)
			{
				if (i == 0)
				{
					//we dont need previous CP, handle is in initial direction.
					Vector3 basePoint = ControlPoints[i];
					Vector3 nextPoint = ControlPoints[(i + 1)];

					// The path leaves the start along InitialRotation's forward, with a handle
					// length of scale times the first segment length.
					Vector3 normal = InitialRotation * Vector3.forward * Vector3.Distance(nextPoint, basePoint);
					Vector3 handle = basePoint + RefinedControlPointsTangentScale * normal;

					Handles.Add(handle);
					continue;
				}
				if (i == (ControlPoints.Count - 1))
				{
					//we dont need next CP, handle is in last direction.
					Vector3 previousPoint = ControlPoints[(i - 1)];
					Vector3 basePoint = ControlPoints[i];

					Vector3 normal = FinalRotation * Vector3.forward * Vector3.Distance(basePoint, previousPoint);
					Vector3 handle = basePoint - RefinedControlPointsTangentScale * normal;

					Handles.Add(handle);
					continue;
				}

				Vector3 prevCP = ControlPoints[i - 1];
				Vector3 baseCP = ControlPoints[i];
				Vector3 nextCP = ControlPoints[i + 1];

				// Both interior handles lie along next minus previous, which keeps the curve
				// smooth through the point. Each reaches scale times its own adjacent segment
				// length. If next equals previous, the direction is zero and both handles collapse
				// onto the point.
				Vector3 dir = Vector3.Normalize(nextCP - prevCP);
				Vector3 h1 = baseCP - RefinedControlPointsTangentScale * dir * (baseCP - prevCP).magnitude;
				Vector3 h2 = baseCP + RefinedControlPointsTangentScale * dir * (nextCP - baseCP).magnitude;

				Handles.Add(h1);
				Handles.Add(h2);
			}
		}


		private void CreateRefinedControlPoints()
		{
			int nbOfHandles = (ControlPoints.Count - 2) * 2 + 2;
			// Handles are rebuilt only when their count differs from 2n-2, so handles appended by
			// AddControlPoint or read from XML are kept.
			if (Handles == null || Handles.Count != nbOfHandles)
			{
				CreateHandles();
			}

			if (RefinedControlPoints == null)
			{
				RefinedControlPoints = new List<SerializableVector3>();
			}
			else
			{
				RefinedControlPoints.Clear();
			}

			//now lets merge CP and Handles. 
			//for n control points, we need (nControlPoints-1)*3+1 refined control points for the whole curve
			int handleIndex = 0;
			// Three control points give P0, H0, H1, P1, H2, H3, P2, which is 7 = (3-1)*3+1 points,
			// consuming the handles in order.
			for (int i = 0; i < ControlPoints.Count; i++)
			{
				if (i == 0)
				{
					RefinedControlPoints.Add(ControlPoints[i]);
					RefinedControlPoints.Add(Handles[handleIndex++]);
				}
				else if (i == (ControlPoints.Count - 1))
				{
					RefinedControlPoints.Add(Handles[handleIndex++]);
					RefinedControlPoints.Add(ControlPoints[i]);
				}
				else
				{
					RefinedControlPoints.Add(Handles[handleIndex++]);
					RefinedControlPoints.Add(ControlPoints[i]);
					RefinedControlPoints.Add(Handles[handleIndex++]);
				}
			}
		}

		private void InitSubCurves()
		{
			// Each sub curve takes 4 points while the offset advances by 3, so neighbours share an
			// end point. Seven refined points give sub curves [0..3] and [3..6].
			int subCurvesCount = (RefinedControlPoints.Count - 1) / 3;
			SubCurves = new BezierPathDetailed[subCurvesCount];
			int offset = 0;
			for (int i = 0; i < subCurvesCount; i++)
			{
				SubCurves[i] = new BezierPathDetailed();
				//all the sub curves should be isolated from inherited rotation
				SubCurves[i].SetConstructionParameters(PrecisionStep, Quaternion.identity, Quaternion.identity);
				
				//four cp
				for (int j = 0; j < 4; ++j)
				{
					SubCurves[i].AddControlPoint(RefinedControlPoints[j + offset], Quaternion.identity);
				}
				
				offset += 3;
				SubCurves[i].InitCurve();
				// Without this, sub curves created here would miss a constraint set before
				// building.
				if (TurnConstraint != null)
				{
					SubCurves[i].SetTurnSpeedConstraint(TurnConstraint.CriticalAngle, TurnConstraint.CriticalAngleSpeedFactor);
				}
			}
		}
	}
}
