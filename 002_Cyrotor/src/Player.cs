/*
 * Holds per-player data tied to an empire: Steam identity, team, player type, AI execution mode,
 * location, state, client state, sync state and latency. ToString formats all of it into one
 * colored diagnostic line.
 */
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

public class Player
{
    public Player(Empire empire)
    {
        this.Empire = empire;
    }

    public Empire Empire { get; protected set; }

    public SteamID SteamID { get; set; }

    public int TeamIndex { get; set; }

    public PlayerType Type { get; set; }

    public AIPlayerExecutionMode AiExecutionMode { get; set; }

    public PlayerLocation Location { get; set; }

    public PlayerState State { get; set; }

    public string LocalizedName { get; set; }

    public string GameClientState { get; set; }

    public GameDiagnosticsInfo GameDiagnosticsInfo { get; set; }

    public SynchronizationState SynchronizationState { get; set; }

    public double Latency { get; set; }

    public override string ToString()
    {
        // The placeholders are out of order: {8} is the team, {9} the AI mode and {7} the state.
        // The #...# and #REVERT# tokens wrap the name and the missing-info fallbacks. The account
        // id prints as eight hex digits after 0x, or as nothing when no SteamID is set.
        return string.Format("[Empire#{0}] #00D0FF#{1}#REVERT# Team{8} ({2},{9},{3}) {7} {4} {5} 0x{6:x8}",
            this.Empire.Index,
            this.LocalizedName,
            this.Type,
            this.Location,
            (string.IsNullOrEmpty(this.GameClientState) ? "#FFA000#NoStateInfo#REVERT#" : this.GameClientState),
            (this.SynchronizationState != SynchronizationState.None ? this.SynchronizationState.ToString() : "#FFA000#NoSyncInfo#REVERT#"),
            (this.SteamID != null ? this.SteamID.AccountID.ToString() : string.Empty),
            this.State,
            this.TeamIndex,
            this.AiExecutionMode);
    }
}
