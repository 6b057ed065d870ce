/*
 * Derives a player's turn state from its type and reported client state. Graphical players map
 * client state names to Playing, Ready or Unset, and headless players are Ready only when forced.
 * The state then gains an encounter variant when the player's empire takes part in an encounter
 * that isn't finished.
 */
using Cyrotor.Unity.Framework;

public abstract class PlayerHelper
{
    protected PlayerHelper()
    {
    }

    public static void ComputePlayerState(Player player, bool forceAIReady)
    {
        // Playing is the fallback for player types other than graphical and headless.
        player.State = PlayerState.Playing;
        if (player.Type == PlayerType.Graphical)
        {
            switch (player.GameClientState)
            {
            case "GameClientState_Turn_Begin":
            case "GameClientState_Turn_Main":
                player.State = PlayerState.Playing;
                break;
            case "GameClientState_Turn_End":
            case "GameClientState_Turn_Ended":
            case "GameClientState_Turn_Finished":
            case "GameClientState_Turn_FinishedAndLocked":
            case "GameClientState_Turn_Elections":
            case "GameClientState_Turn_ElectionsFinished":
            case "GameClientState_Turn_Dump":
            case "GameClientState_Turn_Dump_Finished":
            case "GameClientState_DealWithGameEndingConditions":
            case "GameClientState_DealtWithGameEndingConditions":
            case "GameClientState_Turn_BeginEventDispatch":
            case "GameClientState_Turn_BeginEventDispatched":
                player.State = PlayerState.Ready;
                break;
            default:
                // An unknown or null client state gives Unset, which the encounter step leaves
                // unchanged.
                player.State = PlayerState.Unset;
                break;
            }
        }
        else if (player.Type == PlayerType.Headless)
        {
            // The service is fetched only to assert that it exists; it doesn't affect the state.
            IAIService aiService = Services.GetService<IAIService>();
            Game.AssertNotNull(aiService);
            player.State = (forceAIReady ? PlayerState.Ready : PlayerState.Playing);
        }

        // Only Playing and Ready gain encounter variants; a ready player in an unfinished
        // encounter becomes ReadyButInEncounter.
        if (PlayerHelper.IsEmpireInvolvedInEncounter(player.Empire.Index))
        {
            if (player.State == PlayerState.Playing)
            {
                player.State = PlayerState.PlayingButInEncounter;
            }
            else if (player.State == PlayerState.Ready)
            {
                player.State = PlayerState.ReadyButInEncounter;
            }
        }
    }

    private static bool IsEmpireInvolvedInEncounter(int empireIndex)
    {
        // Returns true at the first unfinished encounter that has a contender for the empire
        // index; finished encounters never count.
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        foreach (Encounter encounter in encounterRepositoryService)
        {
            if (encounter.State != EncounterState.Finished && encounter.GetContenderByEmpireIndex(empireIndex) != null)
            {
                return true;
            }
        }
        return false;
    }
}
