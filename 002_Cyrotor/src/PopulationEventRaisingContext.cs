/*
 * Records who raised a population event and where: the empire it applies to, the instigating
 * empire, and the game entity that served as context. On save, only the empire indices and the
 * context GUID are written. LoadGame maps them back to objects through the game's empire array and
 * the entity repository. Each modifier holds its own clone and calls Release on it when the
 * modifier ends.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

public class PopulationEventRaisingContext : ISerializable, ICloneable
{
    /// <summary>
    /// Cached indices and GUID, filled on read and used by LoadGame; -1 and Zero mean not yet
    /// known.
    /// </summary>
    private int currentEmpireIndex = -1;

    private int instigatorEmpireIndex = -1;

    private GameEntityGUID contextGuid = GameEntityGUID.Zero;

    public PopulationEventRaisingContext(Empire currentEmpire, Empire instigator, IGameEntity context)
    {
        this.CurrentEmpire = currentEmpire;
        this.Instigator = instigator;
        this.Context = context;
    }

    private PopulationEventRaisingContext()
    {
    }

    public Empire CurrentEmpire { get; private set; }

    public Empire Instigator { get; private set; }

    public IGameEntity Context { get; private set; }

    public Population Population { get; set; }

    /// <summary>
    /// Resolves only references that are still null. An index of -1, or one past the end of
    /// game.Empires, throws and is logged; a failure on CurrentEmpire also skips the Instigator
    /// lookup.
    /// </summary>
    public void LoadGame(Game game, PopulationEventModifier populationEventModifier)
    {
        this.Population = populationEventModifier.Population;

        try
        {
            if (this.CurrentEmpire == null)
            {
                this.CurrentEmpire = game.Empires[this.currentEmpireIndex];
            }
            if (this.Instigator == null)
            {
                this.Instigator = game.Empires[this.instigatorEmpireIndex];
            }
        }
        catch (Exception e)
        {
            Game.LogException(e);
        }

        // An invalid GUID leaves Context null with no message. A valid GUID that is missing from
        // the repository logs a warning and also leaves Context null.
        if (this.Context == null)
        {
            var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);

            IGameEntity result = null;
            if (this.contextGuid.IsValid)
            {
                if (gameEntityRepositoryService.TryGetValue(this.contextGuid, out result) == false)
                {
                    Game.LogWarning("[Population] '{0}' LoadGame() failed: Could not find game entity #{1}. If errors follow, this is a data problem.", populationEventModifier.Definition.Name, this.contextGuid);
                }
            }

            this.Context = result;
        }
    }

    public void Release()
    {
        this.CurrentEmpire = null;
        this.Instigator = null;
        this.Context = null;
        this.Population = null;
    }

    #region ICloneable Members

    /// <summary>
    /// Copies the three references into a new context. Population and the cached indices and GUID
    /// are not copied.
    /// </summary>
    public object Clone()
    {
        return new PopulationEventRaisingContext(this.CurrentEmpire, this.Instigator, this.Context);
    }

    #endregion

    #region ISerializable Members

    /// <summary>
    /// Writes the live object's index or GUID when there is one and the cached value otherwise, so
    /// a context whose references were never resolved still saves what it loaded.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.currentEmpireIndex = serializer.SerializeAttribute<int>("CurrentEmpire", this.CurrentEmpire != null ? this.CurrentEmpire.Index : this.currentEmpireIndex);
        this.instigatorEmpireIndex = serializer.SerializeAttribute<int>("Instigator", this.Instigator != null ? this.Instigator.Index : this.instigatorEmpireIndex);
        this.contextGuid = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.Context != null ? this.Context.GUID : this.contextGuid);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    #endregion
}
