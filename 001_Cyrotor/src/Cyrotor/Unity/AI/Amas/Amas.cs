/*
 * Runs an agent group for a set number of iterations, and also holds a debug loop for an adaptive
 * value tracker. The constructor takes its iteration count from the definition, with a floor of 1,
 * and creates an empty AI context dictionary. Run works only after Reset has set the reseted flag.
 * It calls RunOnce the requested number of times and then clears the flag, so every Run needs a
 * fresh Reset. TestAVT builds a tracker over [0, 1] with step 0.0001 and gives it feedback until
 * its value is within one step of 0.9208.
 */
#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Unity.AI.Amas
{
    using Cyrotor.Unity.AI.Amas.AVT;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Amas : AgentGroup
    {
        /// <summary>
        /// Reset sets this and a completed Run clears it; while it is false, Run only logs a
        /// warning.
        /// </summary>
        private bool reseted;
        public List<DEBUG_avtValue> DEBUGAvtValueList = new List<DEBUG_avtValue>();

        public Amas(AmasDefinition amasDefinition, object context)
            : base(amasDefinition, null, context)
        {
            if (amasDefinition == null)
            {
                throw new ArgumentNullException("amasDefinition");
            }

            // A count of zero or below in the definition becomes 1; for example, IterationCount -3
            // gives 1.
            this.IterationCount = Mathf.Max(1, amasDefinition.IterationCount);

            this.AIContext = new Dictionary<StaticString, object>();
        }

        /// <summary>
        /// A named buffer of floats whose size is fixed at construction; the name starts empty.
        /// </summary>
        public class DEBUG_avtValue
        {
            public StaticString Name;
            public float[] ValueList;

            public DEBUG_avtValue(int size)
            {
                Name = string.Empty;
                ValueList = new float[size];
            }
        }

        public static void TestAVT()
        {
            int iteration = 0;

            IAdaptativeValueTracker avt;

            float avtTargetedValue = 0.9208f;
            double valueMin = 0.0;
            double valueMax = 1.0;
            float valueStep = 0.0001f;

            Diagnostics.Log("SearchedValue = {0}", avtTargetedValue);

            AdaptativeValueTrackerBuilder avtBuilder = new AdaptativeValueTrackerBuilder();
            avt = avtBuilder.Build(valueMin, valueMax, valueStep, 1.0);

            while (Mathf.Abs((float)(avt.Value - avtTargetedValue)) > valueStep)
            {
                Diagnostics.Log("============================");
                Diagnostics.Log("Cycle number " + ++iteration);

                Diagnostics.Log("DeltaValue = " + avt.AdvancedAdaptativeValueTracker.DeltaManager.Delta);
                Diagnostics.Log("CurrentValue = " + avt.Value);

                // A difference below one step, which includes any negative difference, asks for a
                // larger value; for example, a value of 0.5 gives -0.4208 and Greater feedback.
                if ((avt.Value - avtTargetedValue) < valueStep)
                {
                    avt.AdjustValue(AdaptativeValueTrackerFeedback.Greater);
                    Diagnostics.Log("-> Increasing value");
                }
                else if ((avt.Value - avtTargetedValue) > valueStep)
                {
                    avt.AdjustValue(AdaptativeValueTrackerFeedback.Lower);
                    Diagnostics.Log("-> Decreasing value");
                }
                else
                {
                    avt.AdjustValue(AdaptativeValueTrackerFeedback.Good);
                    Diagnostics.Log("-> Good value");
                }

                Diagnostics.Log("DeltaValue = " + avt.AdvancedAdaptativeValueTracker.DeltaManager.Delta);
                Diagnostics.Log("CurrentValue = " + avt.Value);
            }

        }

        /// <summary>
        /// Gets a list of all the properties that can be used by the agents in the amas.
        /// </summary>
        public Dictionary<StaticString, object> AIContext { get; private set; }

        /// <summary>
        /// Gets the number of iterations of the ama once run.
        /// </summary>
        public int IterationCount { get; private set; }

        public override void Reset()
        {
            base.Reset();
            this.reseted = true;
        }

        public virtual void Run(int numberOfIterations = -1)
        {
            try
            {
                if (this.reseted == false)
                {
                    Diagnostics.LogWarning("Can't run the agent group {0} because it is not reseted.", this.Name);
                    return;
                }

                // The default -1, or any value of zero or below, falls back to IterationCount;
                // with IterationCount 5, Run() makes 5 RunOnce calls and Run(2) makes 2.
                uint iterations = (uint)(numberOfIterations <= 0 ? this.IterationCount : numberOfIterations);
                for (int i = 0; i < iterations; i++)
                {
                    this.RunOnce();
                }

                // This is cleared only after every iteration finishes; if RunOnce throws, the
                // catch below logs the exception and the flag stays set.
                this.reseted = false;
            }
            catch (System.Exception e)
            {
                // The exception is logged and not rethrown, so callers see no failure.
                Diagnostics.LogError("Amas error. {0}", e.ToString());
            }
        }
    }
}
