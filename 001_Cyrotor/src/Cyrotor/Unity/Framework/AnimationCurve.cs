/*
 * A named wrapper around a UnityEngine.AnimationCurve that implements IDatatableElement and
 * serializes to XML, writing its name as a Name attribute through a string property. On top of
 * plain evaluation it offers evaluation over a remapped x range, output unnormalization, axis
 * scaling, a numeric inverse search and a brute-force nearest-x scan, and every one of them reads
 * the one Curve property. The static unit tests build small keyframe curves and check that
 * EvaluateInverse gets x back from Evaluate(x), and that the scaled-axis and range helpers agree
 * with plain evaluation.
 */
namespace Cyrotor.Unity.Framework
{
	using System;
	using System.Xml.Serialization;

	using Cyrotor.Test;
	using UnityEngine;

	[Serializable]
	public class AnimationCurve : IDatatableElement
	{
		private StaticString name;

		/// <summary>
		/// Curve stays null here, so the null-checking evaluate methods log an error and return 0
		/// until Curve is assigned.
		/// </summary>
		public AnimationCurve()
		{
		}

		public AnimationCurve(StaticString name)
		{
			this.Name = name;
			this.Curve = new UnityEngine.AnimationCurve();
		}

		public AnimationCurve(StaticString name, Keyframe[] keys)
		{
			this.Name = name;
			this.Curve = new UnityEngine.AnimationCurve(keys);
		}

		/// <summary>
		/// The keys go into a new curve object, so later edits to the source curve do not reach
		/// this one.
		/// </summary>
		public AnimationCurve(StaticString name, UnityEngine.AnimationCurve animationCurve)
		{
			this.Name = name;
			this.Curve = new UnityEngine.AnimationCurve(animationCurve.keys);
		}






		/// <summary>
		/// Uses the line y = x on [0, 1]. A precision of float.Epsilon lets the search return early
		/// only on an exact hit, so it mostly runs all its iterations, and the result only has to
		/// land within 0.001.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateInverse()
		{
			Keyframe[] keyframes = new Keyframe[2];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 1.0f, 1.0f);
			keyframes[1] = new Keyframe(1.0f, 1.0f, 1.0f, 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.01f;
			for (float x = 0.0f; x <= 1.0f; x += step)
			{
				float y = curve.Evaluate(x);
				float xbis = curve.EvaluateInverse(y, 0.0f, float.Epsilon);

				Assert.AreEqual(x, xbis, 0.001f);
			}
		}

		/// <summary>
		/// A hump that rises to 1 at 0.5 and falls back to 0. Each y occurs twice, so the search
		/// starts at 0 to settle on the rising side.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateInverse2()
		{
			Keyframe[] keyframes = new Keyframe[3];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 2.0f, 2.0f);
			keyframes[1] = new Keyframe(0.5f, 1.0f, 0.0f, 0.0f);
			keyframes[2] = new Keyframe(1.0f, 0.0f, -2.0f * 1.0f, -2.0f * 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.01f;
			for (float x = 0.0f; x <= 0.5f; x += step)
			{
				float y = curve.Evaluate(x);
				float xbis = curve.EvaluateInverse(y, 0.0f, float.Epsilon);

				Assert.AreEqual(x, xbis, 0.001f);
			}
		}

		/// <summary>
		/// This is the same hump, but the search starts at 0.5 so that it settles on the
		/// falling-side solution.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateInverse3()
		{
			Keyframe[] keyframes = new Keyframe[3];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 2.0f, 2.0f);
			keyframes[1] = new Keyframe(0.5f, 1.0f, 0.0f, 0.0f);
			keyframes[2] = new Keyframe(1.0f, 0.0f, -2.0f * 1.0f, -2.0f * 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.01f;
			for (float x = 0.5f; x <= 1.0f; x += step)
			{
				float y = curve.Evaluate(x);
				float xbis = curve.EvaluateInverse(y, 0.5f, float.Epsilon);

				Assert.AreEqual(x, xbis, 0.001f);
			}
		}

		/// <summary>
		/// The curve is flat at 1 between 0.4 and 0.6, where no x is unique, so the loops test only
		/// the two sloped parts, each starting from its own x0.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateInverse4()
		{
			Keyframe[] keyframes = new Keyframe[4];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 2.5f, 2.5f);
			keyframes[0].tangentMode = 1 + 4 + 16;
			keyframes[1] = new Keyframe(0.4f, 1.0f, 2.5f, 0.0f);
			keyframes[1].tangentMode = 1 + 4 + 16;
			keyframes[2] = new Keyframe(0.6f, 1.0f, -0.0f, -2.5f * 1.0f);
			keyframes[2].tangentMode = 1 + 4 + 16;
			keyframes[3] = new Keyframe(1.0f, 0.0f, -2.5f * 1.0f, -2.5f * 1.0f);
			keyframes[3].tangentMode = 1 + 4 + 16;

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.01f;
			for (float x = 0.0f; x <= 0.4f; x += step)
			{
				float y = curve.Evaluate(x);
				float xbis = curve.EvaluateInverse(y, 0.0f, float.Epsilon);

				Assert.AreEqual(x, xbis, 0.001f);
			}

			for (float x = 0.6f; x <= 1.0f; x += step)
			{
				float y = curve.Evaluate(x);
				float xbis = curve.EvaluateInverse(y, 0.6f, float.Epsilon);

				Assert.AreEqual(x, xbis, 0.001f);
			}
		}

		/// <summary>
		/// On y = x over [0, 2], reading at 2·x with xScale 2 must give the same value as plain
		/// evaluation at x.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateWithScaledXAxis()
		{
			Keyframe[] keyframes = new Keyframe[3];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 1.0f, 1.0f);
			keyframes[1] = new Keyframe(1.0f, 1.0f, 1.0f, 1.0f);
			keyframes[2] = new Keyframe(2.0f, 2.0f, 1.0f, 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.1f;
			for (float xbis = 0.0f; xbis <= 2.0f; xbis += step)
			{
				float y = curve.Evaluate(xbis);
				float ybis = curve.EvaluateWithScaledAxis(2.0f * xbis, 2.0f);

				Assert.AreEqual(y, ybis, 0.001f);
			}
		}


		/// <summary>
		/// A yScale of 2 must exactly double the plain result at every sample.
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_EvaluateWithScaledYAxis()
		{
			Keyframe[] keyframes = new Keyframe[3];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 1.0f, 1.0f);
			keyframes[1] = new Keyframe(1.0f, 1.0f, 1.0f, 1.0f);
			keyframes[2] = new Keyframe(2.0f, 2.0f, 1.0f, 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float step = 0.1f;
			for (float xbis = 0.0f; xbis <= 2.0f; xbis += step)
			{
				float y = curve.Evaluate(xbis);
				float ybis = curve.EvaluateWithScaledAxis(xbis, 1.0f, 2.0f);

				Assert.AreEqual(y * 2.0f, ybis, 0.001f);
			}
		}

		/// <summary>
		/// Keys at times 0, 1 and 2 give an x range of [0, 2], and because y = x the sampled y
		/// range is also [0, 2].
		/// </summary>
		[UnitTestMethod("Framework/AnimationCurve", TestMethodAttribute.Scope.Global)]
		public static void UnitTest_AnimationCurveGetAxisRange()
		{
			Keyframe[] keyframes = new Keyframe[3];
			keyframes[0] = new Keyframe(0.0f, 0.0f, 1.0f, 1.0f);
			keyframes[1] = new Keyframe(1.0f, 1.0f, 1.0f, 1.0f);
			keyframes[2] = new Keyframe(2.0f, 2.0f, 1.0f, 1.0f);

			AnimationCurve curve = new AnimationCurve();
			curve.Curve = new UnityEngine.AnimationCurve(keyframes);

			float min, max;
			curve.GetXAxisRange(out min, out max);

			float minY, maxY;
			curve.GetYAxisRange(out minY, out maxY, 100.0f);

			Assert.AreEqual(0.0f, min);
			Assert.AreEqual(2.0f, max);

			Assert.AreEqual(0.0f, minY);
			Assert.AreEqual(2.0f, maxY);
		}

		// --------------------------------------------------------
		/// <summary>
		/// Gets or sets the animation curve.
		/// </summary>
		[UnityEngine.SerializeField, XmlElement]
		public UnityEngine.AnimationCurve Curve { get; set; }

		/// <summary>
		/// Gets or sets the name that identifies the animation curve.
		/// </summary>
		[XmlIgnore]
		public StaticString Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Name is XmlIgnore, so this string view is what XML reads and writes, with the conversion
		/// to and from StaticString going through this property.
		/// </summary>
		[UnityEngine.SerializeField, XmlAttribute("Name")]
		public string XmlSerializableName { get { return this.Name; } set { this.Name = value; } }


		public virtual void PostDeserialization()
		{
		}

		/// <summary>
		/// Returns the forward difference (f(x+h) − f(x)) / h; if f(1) = 1 and f(1.01) = 1.0201,
		/// the result is 2.01. Only an h of exactly 0 throws, and a negative h gives a backward
		/// difference.
		/// </summary>
		public float ComputeDifferenceQuotient(float x, float h = 0.01f)
		{
			if (h == 0.0f)
			{
				throw new ArgumentOutOfRangeException("h", "h must be strictly greater than 0.");
			}

			float diff = this.Curve.Evaluate(x + h) - this.Curve.Evaluate(x);
			float result = diff / h;
			return result;
		}

		public float Evaluate(float xValue)
		{
			if (this.Curve == null)
			{
				Diagnostics.LogError("Tried to evaluate an non-initialized curve.");
				return 0.0f;
			}

			float result = this.Curve.Evaluate(xValue);
			return result;
		}

		/// <summary>
		/// Maps x to (x − min) / range and clamps the result to [0, 1]: with min 10 and max 20, an
		/// x of 25 gives 1.5, which clamps to 1. Reversed bounds also work, since min 20, max 10
		/// and x 12 give 0.8. A near-zero range evaluates the curve at xMinimumValue itself,
		/// without normalizing.
		/// </summary>
		public float Evaluate(float xValue, float xMinimumValue, float xMaximumValue)
		{
			if (this.Curve == null)
			{
				Diagnostics.LogError("Tried to evaluate an non-initialized curve.");
				return 0.0f;
			}

			float range = xMaximumValue - xMinimumValue;
			if (Math.Abs(range) < float.Epsilon)
			{
				return this.Curve.Evaluate(xMinimumValue);
			}

			float normalizedValue = Mathf.Clamp01((xValue - xMinimumValue) / range);
			return this.Curve.Evaluate(normalizedValue);
		}

		/// <summary>
		/// The curve is read at the raw x and its output is mapped from [0, 1] onto [min, max], so
		/// an output of 0.25 with bounds 10 and 30 gives 15. Equal bounds are allowed and always
		/// return the minimum.
		/// </summary>
		public float EvaluateAndUnnormalize(float xValue, float yMinimumValue, float yMaximumValue)
		{
			if (this.Curve == null)
			{
				Diagnostics.LogError("Tried to evaluate an non-initialized curve.");
				return 0.0f;
			}

			if (yMaximumValue < yMinimumValue)
			{
				throw new ArgumentOutOfRangeException("yMaximumValue", "yMaximumValue must be greater than yMinimumValue.");
			}

			float range = yMaximumValue - yMinimumValue;
			float normalizedValue = this.Curve.Evaluate(xValue);
			return yMinimumValue + (normalizedValue * range);
		}

		/// <summary>
		/// A Newton-style search for an x in [0, 1] with Curve(x) close to yValue, starting from x0
		/// and taking the slope from ComputeDifferenceQuotient with h 0.01. Each step is clamped to
		/// ±1 and x to [0, 1]. If the slope's size is 0.01 or less, x moves a fixed 0.01 to the
		/// right, or to the left once x0 reaches 1. The loop runs maximumIterationCount − 1 times
		/// and returns the first x within precision, or otherwise the last x. For example, on y = x
		/// with yValue 0.5 and x0 0, the slope is 1 and deltaX is 0.5, so x reaches 0.5 in a single
		/// step.
		/// </summary>
		public float EvaluateInverse(float yValue, float x0 = 0f, float precision = 1e-3f, int maximumIterationCount = 10)
		{
			float y0 = this.Curve.Evaluate(x0);

			for (int i = 1; i < maximumIterationCount; ++i)
			{
				float diffQuotient = this.ComputeDifferenceQuotient(x0, 0.01f);
				float deltaX = 0.0f;
				if (Math.Abs(diffQuotient) > 0.01f)
				{
					deltaX = Mathf.Clamp((yValue - y0) / diffQuotient, -1.0f, 1.0f);
				}
				else
				{
					deltaX = (x0 < 1.0f) ? 0.01f : -0.01f;
				}

				float x = Mathf.Clamp(x0 + deltaX, 0.0f, 1.0f);
				float y = this.Curve.Evaluate(x);
				if (Math.Abs(y - yValue) < precision)
				{
					return x;
				}

				x0 = x;
				y0 = y;
			}

			return x0;
		}

		/// <summary>
		/// xScale stretches the input, so with xScale 2 an input of 4 reads the curve at 2, and
		/// yScale multiplies the output. An xScale of 0 or below logs a warning and returns
		/// Curve.Evaluate(0) without applying yScale.
		/// </summary>
		public float EvaluateWithScaledAxis(float xValue, float xScale = 1.0f, float yScale = 1.0f)
		{
			if (this.Curve == null)
			{
				Diagnostics.LogError("Tried to evaluate an non-initialized curve.");
				return 0.0f;
			}

			if (xScale <= 0.0f)
			{
				Diagnostics.LogWarning("Tried to evaluate a curve with an X-Axis scaled to 0.");
				return Curve.Evaluate(0.0f);
			}

			return Curve.Evaluate(xValue / xScale) * yScale;
		}

		/// <summary>
		/// Scans forward from xMin in steps of xPrecision and keeps the x with the smallest |y −
		/// yValue|. The comparison is strict, so on a tie the earlier x wins. The last sample can
		/// pass xMax by up to one step. With the default arguments the scan takes about 1000
		/// evaluations.
		/// </summary>
		public float FindNearestXValue(float yValue, float xMin = 0.0f, float xMax = 1.0f, float xPrecision = 0.001f)
		{
			if (xPrecision <= 0f)
			{
				throw new ArgumentOutOfRangeException("xPrecision");
			}

			if (xMin >= xMax)
			{
				throw new ArgumentOutOfRangeException("xMin");
			}

			float x = xMin;
			float y = Curve.Evaluate(x);
			float diffY = Math.Abs(y - yValue);

			float nearestX = x;
			float nearestDiffY = diffY;

			while (x < xMax)
			{
				x += xPrecision;
				y = Curve.Evaluate(x);
				diffY = Math.Abs(y - yValue);

				if (diffY < nearestDiffY)
				{
					nearestX = x;
					nearestDiffY = diffY;
				}
			}

			return nearestX;
		}

		/// <summary>
		/// Finds the range of keyframe times, not values. With a null curve or no keys, the outputs
		/// stay float.MaxValue and float.MinValue, so a minimum above the maximum means empty.
		/// </summary>
		public void GetXAxisRange(out float minimumValue, out float maximumValue)
		{
			minimumValue = float.MaxValue;
			maximumValue = float.MinValue;

			if (this.Curve == null || this.Curve.keys == null)
			{
				return;
			}

			for (int i = 0; i < this.Curve.keys.Length; ++i)
			{
				Keyframe keyframe = this.Curve.keys[i];
				minimumValue = Mathf.Min(minimumValue, keyframe.time);
				maximumValue = Mathf.Max(maximumValue, keyframe.time);
			}
		}

		/// <summary>
		/// About precision + 1 samples; precision 10 over [0, 2] steps by 0.2. The last sample is
		/// clamped to maxX so maxX is always included. With no keys, the loop never runs, and the
		/// outputs stay MaxValue and MinValue.
		/// </summary>
		public void GetYAxisRange(out float minimumValue, out float maximumValue, float precision = 10f)
		{
			if (precision < 1f)
			{
				throw new ArgumentOutOfRangeException("precision");
			}

			minimumValue = float.MaxValue;
			maximumValue = float.MinValue;

			float minX, maxX;
			this.GetXAxisRange(out minX, out maxX);

			// A fractional precision also works: 2.5 over [0, 1] gives a step of 0.4 and i from 0
			// to 3, so x takes 0, 0.4, 0.8 and then 1.2, which clamps to 1. With one key the step
			// is 0 and every sample hits the same x.
			float step = (maxX - minX) / precision;
			for (long i = 0; minX <= maxX && i < precision + 1f; ++i)
			{
				float x = Mathf.Min(minX + (i * step), maxX);
				float y = this.Evaluate(x);
				minimumValue = Mathf.Min(minimumValue, y);
				maximumValue = Mathf.Max(maximumValue, y);
			}
		}

		/// <summary>
		/// Only the name and the keys carry over, and the name gains " (clone)" each time, so
		/// cloning a clone adds it twice. The result is always a base AnimationCurve, even when
		/// called on a subclass.
		/// </summary>
		public AnimationCurve Clone()
		{
			AnimationCurve clone = new AnimationCurve((StaticString)String.Format("{0} (clone)", this.name), this.Curve.keys);
			return clone;
		}
	}
}
