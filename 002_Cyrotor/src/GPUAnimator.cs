/*
 * Keeps the animations being played, starts each one on Play, ticks them every Update and drops
 * those that have terminated. It also lends them a colour evolution service that is fetched on
 * demand.
 */
using System.Collections.Generic;

public class GPUAnimator
{
    #region Fields

    private List<IGPUAnimation> removeList;

    private List<IGPUAnimation> animations;

    private IGPUColorEvolutionService colorEvolutionService;

    #endregion

    #region Constructors and Destructors

    public GPUAnimator()
    {
        animations = new List<IGPUAnimation>();
        removeList = new List<IGPUAnimation>();
    }

    #endregion

    #region Public Properties

    public int RendererContextIndex { get; set; }

    /// <summary>
    /// Fetched again whenever it is missing or reports not Loaded, so the result may still be null
    /// or unloaded.
    /// </summary>
    public IGPUColorEvolutionService ColorEvolutionService
    {
        get
        {
            if (colorEvolutionService == null || !colorEvolutionService.Loaded)
            {
                GetColorEvolutionService();
            }
            return colorEvolutionService;
        }
    }

    /// <summary>
    /// Checks the cached service only and never triggers a fetch.
    /// </summary>
    public bool IsColorEvolutionServiceAvailable
    {
        get
        {
            return colorEvolutionService != null && colorEvolutionService.Loaded;
        }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// The animation is added before Start, so one that finishes during Start is still removed by
    /// the next Update.
    /// </summary>
    public void Play(IGPUAnimation animation)
    {
        if (animation == null)
            return;
        animations.Add(animation);
        animation.Start(this);
    }

    /// <summary>
    /// Drops the animations without calling Stop, so their states stay as they were.
    /// </summary>
    public void StopAll()
    {
        animations.Clear();
    }

    /// <summary>
    /// Removal is deferred to a second loop so the list is not modified while it is indexed; an
    /// instance played twice is queued twice and both entries are removed.
    /// </summary>
    public void Update(float dt)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            animations[i].Update(this, dt);
            if (animations[i].IsTerminated)
            {
                removeList.Add(animations[i]);
            }
        }

        for (int i = 0; i < removeList.Count; i++)
        {
            animations.Remove(removeList[i]);
        }
        removeList.Clear();
    }

    #endregion

    #region Methods

    private void GetColorEvolutionService()
    {
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
    }

    #endregion

}
