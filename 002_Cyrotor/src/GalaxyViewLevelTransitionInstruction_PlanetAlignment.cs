/*
 * Asks a star system to align its planets when the instruction begins. The star system is taken
 * from the target or source level, depending on galaxyViewLevelToUpdate, and the animation runs
 * for a part of the transition's duration. The alignment type comes from the virtual
 * GetPlanetAlignmentType, so subclasses can choose it per star system.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Performs the planets alignment for the selected star system.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_PlanetAlignment : GalaxyViewLevelTransitionInstruction
{
    #region Public Types

    public enum GalaxyViewLevelType
    {
        Source,
        Target
    }

    #endregion

    #region Serialize Members

    [SerializeField]
    private GalaxyStarSystem.PlanetsAlignmentType planetAlignmentType;
    /// <summary>
    /// Scales the transition's Duration; 0.5 with Duration 2 aligns over one second.
    /// </summary>
    [SerializeField]
    protected float durationRatio = 1.0f;
    [SerializeField]
    protected GalaxyViewLevelType galaxyViewLevelToUpdate = GalaxyViewLevelType.Target;

    #endregion

    #region Public Methods

    /// <summary>
    /// The base version ignores the star system and returns the serialized type.
    /// </summary>
    public virtual GalaxyStarSystem.PlanetsAlignmentType GetPlanetAlignmentType(GalaxyStarSystem starSystem)
    {
        return this.planetAlignmentType;
    }

    #endregion

    #region Protected Methods

    protected override void BeginInstruction()
    {
        float duration = this.Transition.Duration * this.durationRatio;

        GalaxyStarSystem starSystem = this.GetContext();
        // With no star system found, no alignment is requested, but the instruction still counts
        // as running.
        if (starSystem != null)
        {
            starSystem.RequestPlanetsAlignment(this.GetPlanetAlignmentType(starSystem), duration);
        }

        base.BeginInstruction();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Target mode uses Target's star system if Target implements IStarSystemGalaxyViewLevel.
    /// Source mode first checks whether Target is the system management level and takes its
    /// SourceStarSystem; otherwise it uses Source's star system. If none match, it returns null.
    /// </summary>
    protected GalaxyStarSystem GetContext()
    {
        GalaxyStarSystem context = null;
        if (this.galaxyViewLevelToUpdate == GalaxyViewLevelType.Target)
        {
            IStarSystemGalaxyViewLevel starSystemGalaxyViewLevel = this.Transition.Target as IStarSystemGalaxyViewLevel;
            if (starSystemGalaxyViewLevel != null)
            {
                context = starSystemGalaxyViewLevel.StarSystem;
            }
        }
        else
        {
            if (this.Transition.Target is GalaxyViewLevel_SystemManagement)
            {
                GalaxyViewLevel_SystemManagement systemManagement = this.Transition.Target as GalaxyViewLevel_SystemManagement;
                context = systemManagement.SourceStarSystem;
            }
            else
            {
                IStarSystemGalaxyViewLevel starSystemGalaxyViewLevel = this.Transition.Source as IStarSystemGalaxyViewLevel;
                if (starSystemGalaxyViewLevel != null)
                {
                    context = starSystemGalaxyViewLevel.StarSystem;
                }
            }
        }

        return context;
    }

    #endregion
}
