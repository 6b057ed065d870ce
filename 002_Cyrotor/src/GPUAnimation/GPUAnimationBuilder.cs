/*
 * Builds and runs chains of GPU animation steps. The builder appends each step by wrapping what it
 * has so far and the new step in a Compound, so steps run strictly one after another. Every step
 * is a small state machine in Base: it starts only from Unknown and is updated only until it
 * reaches Success or Failure, while subclasses supply DoStart and DoUpdate. SetColor hands its
 * colour change to the animator's colour service and finishes at once. Delay finishes once
 * accumulated time reaches its duration.
 */
using GPUAnimation;

using UnityEngine;

public class GPUAnimationBuilder
{
    #region Fields

    private GPUAnimation.Base action;

    #endregion

    #region Constructors and Destructors

    #endregion

    #region Public Properties

    /// <summary>
    /// Null until a step has been added; otherwise the root of the chain, to be handed to
    /// GPUAnimator.Play.
    /// </summary>
    public IGPUAnimation Animation
    {
        get { return this.action; }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Each call returns a fresh builder, so chains never share steps.
    /// </summary>
    public static GPUAnimationBuilder New()
    {
        return new GPUAnimationBuilder();
    }

    public GPUAnimationBuilder Delay(float duration)
    {
        var delay = new Delay();
        delay.Duration = duration;
        Compound(delay);
        return this;
    }

    public GPUAnimationBuilder SetColor(int slot, Color32 targetColor, float speed)
    {
        var color = new SetColor();
        color.Slot = slot;
        color.Speed = speed;
        color.TargetColor = targetColor;
        Compound(color);
        return this;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The tree nests to the left. For example, Delay(1).SetColor(...).Delay(2) gives
    /// Compound(Compound(Delay 1, SetColor), Delay 2), and the steps run in the order they were
    /// added.
    /// </summary>
    private void Compound(GPUAnimation.Base anim)
    {
        if (action == null)
        {
            action = anim;
        }
        else
        {
            var last = new Compound();
            last.First = action;
            last.Second = anim;
            action = last;
        }
    }
    #endregion
}

namespace GPUAnimation
{
    public abstract class Base : IGPUAnimation
    {

        #region Public Properties

        public virtual int Slot { get; set; }

        public virtual float Speed { get; set; }

        public virtual GPUAnimationState State { get; protected set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Every step begins in Unknown, the only state from which Start does anything.
        /// </summary>
        public Base()
        {
            State = GPUAnimationState.Unknown;
        }

        #endregion

        #region Public Properties
        public bool CanStart
        {
            get { return State == GPUAnimationState.Unknown; }
        }

        public bool IsTerminated
        {
            get { return State == GPUAnimationState.Success || State == GPUAnimationState.Failure; }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// A repeated Start is ignored, because CanStart is false once DoStart has changed the
        /// state.
        /// </summary>
        public virtual void Start(GPUAnimator animator)
        {
            if (!CanStart)
            {
                return;
            }

            this.DoStart(animator);
        }

        /// <summary>
        /// Marks only this node as Success; a Compound's children keep their own states.
        /// </summary>
        public virtual void Stop()
        {
            State = GPUAnimationState.Success;
        }

        /// <summary>
        /// Terminated steps are skipped, so DoUpdate never runs after Success or Failure.
        /// </summary>
        public virtual void Update(GPUAnimator animator, float dt)
        {
            if (IsTerminated)
            {
                return;
            }

            this.DoUpdate(animator, dt);
        }
        #endregion

        #region Methods

        protected abstract void DoStart(GPUAnimator animator);

        protected abstract void DoUpdate(GPUAnimator animator, float dt);
        #endregion

    }

    public class Compound : Base
    {
        #region Fields

        private Base first;

        private Base second;

        #endregion

        #region Constructors and Destructors

        public Compound()
        {
            this.first = null;
            this.second = null;
        }

        #endregion

        #region Public Properties

        public virtual Base First
        {
            get { return this.first; }

            set { this.first = value; }
        }

        public virtual Base Second
        {
            get { return this.second; }

            set { this.second = value; }
        }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return string.Format("Compound:[ First:{0}, Second:{1} ]", First.ToString(), Second.ToString());
        }

        #endregion

        #region Methods

        /// <summary>
        /// The compound is Running even if First finishes inside its own Start.
        /// </summary>
        protected override void DoStart(GPUAnimator animator)
        {
            First.Start(animator);
            State = GPUAnimationState.Running;
        }

        /// <summary>
        /// Advances one phase per call. First is updated until it terminates, then Second is
        /// started on the next call, then Second is updated. Only on the call after Second
        /// terminates does the compound take Failure if either child failed, otherwise Success. So
        /// each step boundary costs one Update.
        /// </summary>
        protected override void DoUpdate(GPUAnimator animator, float dt)
        {
            if (!First.IsTerminated)
            {
                First.Update(animator, dt);
            }
            else if (Second.CanStart)
            {
                Second.Start(animator);
            }
            else if (Second.IsTerminated)
            {
                bool failure = First.State == GPUAnimationState.Failure || Second.State == GPUAnimationState.Failure;
                State = failure ? GPUAnimationState.Failure : GPUAnimationState.Success;
            }
            else
            {
                Second.Update(animator, dt);
            }
        }

        #endregion

    }

    public class SetColor : Base
    {
        public SetColor()
        {

        }
        #region Public Properties

        public Color32 TargetColor { get; set; }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return string.Format("SetColor:[Slot:{0}, TargetColor:{1}, State:{2} ]", Slot, TargetColor, State);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finishes during Start, so the animator drops it on its next Update, and DoUpdate below
        /// is never reached.
        /// </summary>
        protected override void DoStart(GPUAnimator animator)
        {
            animator.ColorEvolutionService.ChangeColorSlot(Slot, TargetColor, Speed);
            State = GPUAnimationState.Success;
        }

        protected override void DoUpdate(GPUAnimator animator, float dt)
        {

        }

        #endregion
    }

    public class Delay : Base
    {
        #region Fields

        private float currentTime;

        #endregion

        #region Constructors and Destructors

        public Delay()
        {

        }

        #endregion

        #region Public Properties

        public float Duration { get; set; }

        #endregion

        #region Public Methods and Operators

        public override string ToString()
        {
            return string.Format("Delay:[Duration:{0}, CurrentTime:{1}, State:{2} ]", Duration, currentTime, State);
        }

        #endregion

        #region Methods

        protected override void DoStart(GPUAnimator animator)
        {
            // Time is reset here, so elapsed time is counted only from this Start.
            this.currentTime = 0;
            State = GPUAnimationState.Running;
        }

        protected override void DoUpdate(GPUAnimator animator, float dt)
        {
            // For example, with a Duration of 0.5 and a dt of 0.2, the third update reaches 0.6
            // and succeeds; a Duration of zero or less succeeds on the first update.
            this.currentTime += dt;
            if (this.currentTime >= Duration)
            {
                this.State = GPUAnimationState.Success;
            }
        }
        #endregion
    }

}
