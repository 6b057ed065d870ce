using System.Linq;
using Cyrotor.Unity.Framework;

/// <summary>
/// Factory that builds a <see cref="QuestEffectContext"/>.
/// </summary>
public class QuestEffectContextFactory
{
    #region Default Class
    public QuestEffectContextFactory()
    {
    }
    #endregion

    /// <summary>
    /// Creates a context out of an input argument that has just been set via the interpreter.
    /// </summary>
    /// <param name="inputVariable">The input variable.</param>
    /// <returns>A <see cref="QuestEffectContext"/>.</returns>
    public static QuestEffectContext CreateContext(QuestInputArgument inputVariable)
    {
        Galaxy galaxy;
        Constellation constellation;
        System.Collections.Generic.IEnumerable<IGameEntity> gameEntities = null;
        if (inputVariable.TryGetValue<Galaxy>(out galaxy))
        {
            // The galaxy instance is not kept. The context looks up the current galaxy when used.
            return new QuestEffectContextGalaxy();
        }
        else if (inputVariable.TryGetValue<Constellation>(out constellation))
        {
            return new QuestEffectContextConstellation(constellation);
        }
        else if (inputVariable.TryGetEnumerableValue<IGameEntity>(out gameEntities))
        {
            // An empty enumeration fails the non-empty assertion in the constructor.
            return new QuestEffectContextEntities(gameEntities.ToArray());
        }

        return null;
    }

    /// <summary>
    /// Creates a context out of a variable that has just been set via the interpreter.
    /// </summary>
    /// <param name="inputVariable">The input variable.</param>
    /// <returns>A <see cref="QuestEffectContext"/>.</returns>
    public static QuestEffectContext CreateContext(QuestVariable inputVariable)
    {
        Galaxy galaxy;
        Constellation constellation;
        System.Collections.Generic.IEnumerable<IGameEntity> gameEntities = null;
        if (inputVariable.TryGetValue<Galaxy>(out galaxy))
        {
            return new QuestEffectContextGalaxy();
        }
        else if (inputVariable.TryGetValue<Constellation>(out constellation))
        {
            return new QuestEffectContextConstellation(constellation);
        }
        else if (inputVariable.TryGetEnumerableValue<IGameEntity>(out gameEntities))
        {
            return new QuestEffectContextEntities(gameEntities.ToArray());
        }

        return null;
    }
}
