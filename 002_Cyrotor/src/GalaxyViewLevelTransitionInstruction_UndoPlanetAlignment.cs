/// <summary>
/// Un-does the planets alignment for the selected star system.
/// Do nothing if the star system is the currently focused star system.
/// </summary>
public class GalaxyViewLevelTransitionInstruction_UndoPlanetAlignment : GalaxyViewLevelTransitionInstruction_PlanetAlignment
{
    #region Public Methods

    /// <summary>
    /// The focused system is asked for its current alignment, so it stays as it is. Every other
    /// system goes back to unaligned.
    /// </summary>
    public override GalaxyStarSystem.PlanetsAlignmentType GetPlanetAlignmentType(GalaxyStarSystem starSystem)
    {
        if (starSystem.IsFocused)
        {
            return starSystem.PlanetsAlignmentTypeCurrent;
        }
        else
        {
            return GalaxyStarSystem.PlanetsAlignmentType.Unaligned;
        }
    }

    #endregion

}
