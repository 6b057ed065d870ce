/*
 * Targets every star system node in the galaxy of the current game. It stores no identity and
 * keeps the base class's empty serialization and packing. The galaxy is fetched from the game
 * service on first use and then cached.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Context that designates the galaxy.
/// </summary>
public class QuestEffectContextGalaxy : QuestEffectContext
{
    #region Fields
    private Galaxy cachedGalaxy;
    #endregion

    #region Default Class
    public QuestEffectContextGalaxy()
    {
    }
    #endregion

    #region Properties
    private Galaxy Galaxy
    {
        get
        {
            // If the game service or its game is missing, or the game is not a Game, the cache
            // stays null. The lookup is then retried on the next access, and callers log an error
            // and skip the effect.
            if (this.cachedGalaxy == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                if (gameService != null && gameService.Game != null)
                {
                    Game game = gameService.Game as Game;
                    if (game != null)
                    {
                        this.cachedGalaxy = game.Galaxy;
                    }
                }
            }
            return this.cachedGalaxy;
        }
    }
    #endregion

    public override void ApplyEffect(QuestEffectDefinition definition)
    {
        if (this.Galaxy == null)
        {
            Quest.LogError("[Quests] cannot apply quest effect {0} on galaxy : galaxy is null!", definition.Name);
            return;
        }

        foreach (StarSystemNode systemNode in this.Galaxy.StarSystemNodes)
        {
            definition.Apply(systemNode);
        }
    }

    public override void RemoveEffect(QuestEffectDefinition definition)
    {
        if (this.Galaxy == null)
        {
            Quest.LogError("[Quests] cannot remove quest effect {0} on galaxy : galaxy is null!", definition.Name);
            return;
        }

        foreach (StarSystemNode systemNode in this.Galaxy.StarSystemNodes)
        {
            definition.Remove(systemNode);
        }
    }

    public override string BuildContextString()
    {
        return Gui.Localize("%QuestActionDescriptionGalaxyContextTitle");
    }

    public override bool Equals(QuestEffectContext other)
    {
        // Any two galaxy contexts are equal, since neither carries any state to compare.
        return other is QuestEffectContextGalaxy;
    }
}
