/// <summary>
/// Animation contract with a settable Slot, a state and a terminated flag. Start and Update take a
/// GPUAnimator, Update also takes a float delta, and Stop takes no arguments.
/// </summary>
public interface IGPUAnimation
{
    int Slot { get; set; }
    GPUAnimationState State { get; }
    bool IsTerminated { get; }
    
    void Start(GPUAnimator animator);
    void Stop();
    void Update(GPUAnimator animator, float dt);
}
