/*
 * Tracks the progress of one transition between views: BeginTransition records the target view and
 * parameters and resets Time to zero, Update advances Time clamped at Duration, and IsFinished
 * reports when Duration has been reached.
 */
namespace Cyrotor.Unity.View
{
    using System;
    using UnityEngine;

    [Serializable]
    public class ViewTransition
    {
        public GameObject From;
        public GameObject To;
        public float FadeDuration;
        public float Duration = 1f;

        public void BeginTransition(IView target, object[] parameters)
        {
            this.Target = target;
            this.Time = 0f;
            this.Parameters = parameters;
        }

        public void EndTransition()
        {
            this.Target = null;
            // A Time of -1 keeps IsFinished false while idle, given a non-negative Duration.
            this.Time = -1f;
        }

        public void Update(float delta)
        {
            this.Time += delta;
            // With Duration 1, two updates of 0.6 reach 1.2, which is clamped to 1 and finishes
            // the transition.
            if (this.Duration <= this.Time)
            {
                this.Time = this.Duration;
            }
        }

        internal object[] Parameters
        {
            get;
            set;
        }

        internal IView Target
        {
            get;
            set;
        }

        internal float Time
        {
            get;
            set;
        }

        internal bool IsFinished
        {
            get
            {
                return this.Duration <= this.Time;
            }
        }
    }
}
