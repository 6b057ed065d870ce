// Stand-in for the AI module's state and execution-mode enumerations (namespace Cyrotor.AI.Common).
namespace Cyrotor.AI.Common
{
    /// <summary>
    /// The state the AI reports in its signals, in the order of the game's own AIState, which the
    /// game's AI class takes it as.
    /// </summary>
    public enum AIState
    {
        None,
        WaitingForBeginTurn,
        ExecutingBeginTurn,
        Running,
        WaitingForEndTurn,
        Releasing,
        Released,
    }

    /// <summary>
    /// How the AI plays an empire. The game names it under two sets of names: Main and Brain give
    /// the AI the empire; Background and Avatar run it beside a human player; Disabled and Inherit
    /// leave the empire to its player.
    /// </summary>
    public enum AIPlayerExecutionMode
    {
        Disabled,
        Main,
        Background,
        Inherit = Disabled,
        Brain = Main,
        Avatar = Background,
    }
}
