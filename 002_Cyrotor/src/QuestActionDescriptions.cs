/*
 * Turns quest actions into localized text for the user interface, and stores each action's data
 * through two paths: named attribute and element serialization, and a binary Pack/Unpack pair. The
 * base ToGuiString does the rendering. A LocalizationKey, when set, replaces everything else;
 * otherwise it joins each line from BuildEffectDescriptions with the target text from
 * BuildContextString and the turn suffix from BuildDurationString. Each subclass overrides those
 * hooks and looks up entities, databases and services only when the text is built. Every Pack
 * writes the base fields first and then its own, in exactly the order its Unpack reads them back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

using Cyrotor.Serialization;
using System.Collections.Generic;

/// <summary>
/// The base description has no effect lines and a duration of zero. Its three fields are used by
/// every persistence path, so a new base field has to be added to SerializeAttributes, Pack and
/// Unpack together.
/// </summary>
public class QuestActionDescription : Cyrotor.Serialization.ISerializable
{
    /// <summary>
    /// Deserialization starts from this parameterless form. The keys start empty rather than null,
    /// so the IsNullOrEmpty checks fall through to generated text and Pack can write them, since
    /// BinaryWriter.Write(string) rejects null.
    /// </summary>
    public QuestActionDescription()
    {
        IsPreview = true;

        LocalizationKey = string.Empty;
        ContextLocalizationKey = string.Empty;
    }

    public QuestActionDescription(bool isPreview, string localizationKey, string contextLocalizationKey)
    {
        IsPreview = isPreview;

        LocalizationKey = localizationKey;
        ContextLocalizationKey = contextLocalizationKey;
    }

    /// <summary>
    /// The timed subclasses read this flag to choose between a definition's fixed length and live
    /// game state, and a preview never counts as ongoing.
    /// </summary>
    public bool IsPreview { get; private set; }

    public string LocalizationKey { get; protected set; }

    public string ContextLocalizationKey { get; protected set; }

    /// <summary>
    /// Returning zero makes BuildDurationString return an empty string, so an action without an
    /// override shows no turn suffix.
    /// </summary>
    public virtual int Duration
    {
        get
        {
            return 0;
        }
    }

    #region ISerializable Members

    /// <summary>
    /// Each result is assigned back to its property, so afterwards the properties hold what the
    /// serializer returned. The attribute names are the keys stored in saved data and must stay
    /// stable.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        IsPreview = serializer.SerializeAttribute<bool>("IsPreview", this.IsPreview);
        LocalizationKey = serializer.SerializeAttribute<string>("LocalizationKey", this.LocalizationKey);
        ContextLocalizationKey = serializer.SerializeAttribute<string>("ContextLocalizationKey", this.ContextLocalizationKey);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    { }

    #endregion

    #region public interface

    // Build the format string tha describes quest's action additional context
    public virtual string BuildContextString()
    {
        // Only ContextLocalizationKey is used here. An empty key gives an empty string, and
        // subclasses treat that as the signal to generate their own target text.
        StringBuilder sb = new StringBuilder();

        /* Append format string usually based on different localization keys (code is stored in action's implementations) */
        if (!string.IsNullOrEmpty(this.ContextLocalizationKey))
        {
            sb.Append(Gui.Localize(this.ContextLocalizationKey));
        }

        return sb.ToString();
    }

    public virtual List<EffectDescription> BuildEffectDescriptions()
    {
        // The base returns an empty list. When ToGuiString gets an empty list and has no
        // LocalizationKey, it logs a warning and produces an empty string, so subclasses are
        // expected to return at least one entry.
        List<EffectDescription> effectDescriptionList = new List<EffectDescription>();

        return effectDescriptionList;
    }

    public virtual string BuildDurationString()
    {
        // For example, a duration of 3 gives " (3", then the text localized from %TurnSymbol, then
        // ")". A value at or above GuiQuest.InfiniteDurationThreshold prints "[infinite]" in place
        // of the number. Zero or negative values, such as the -1 from a missing live quest effect,
        // give an empty string. The leading space lets the result be appended straight after other
        // text.
        int duration = this.Duration;
        StringBuilder sb = new StringBuilder();

        if (duration > 0)
        {
            sb.Append(" (");

            sb.Append(this.Duration >= GuiQuest.InfiniteDurationThreshold ? "[infinite]" : this.Duration.ToString());
            sb.Append(Gui.Localize("%TurnSymbol"));

            sb.Append(")");
        }

        return sb.ToString();
    }

    public virtual string ToGuiString(bool showDuration = true)
    {
        // When showDuration is false, no turn suffix is added in either branch; the rest of the
        // text is the same.
        StringBuilder sb = new StringBuilder();

        // Use the localization key if we have one
        if (!string.IsNullOrEmpty(this.LocalizationKey))
        {
            // A localized LocalizationKey replaces all generated text. In this branch, neither the
            // context nor the effect descriptions are built.
            sb.Append(Gui.Localize(this.LocalizationKey));

            if (showDuration)
            {
                sb.Append(this.BuildDurationString());
            }
        }
        else
        {
            // The context is built once and reused, because every effect line repeats the same
            // target text.
            string contextstring = this.BuildContextString();
            List<EffectDescription> effectDescriptionList = this.BuildEffectDescriptions();

            // The warning only records the empty list. The loop below then runs zero times, so the
            // method returns an empty string.
            if (effectDescriptionList.Count == 0)
            {
                Quest.LogWarning("[Quests] could not generate any effect description for {0} (force modifier ?)", this.GetType().ToString());
            }

            for (int i = 0; i < effectDescriptionList.Count; i++)
            {
                EffectDescription effectDescription = effectDescriptionList[i];
                Game.AssertNotNull(effectDescription);

                // Don't display "on …" when the context already names the effect's target
                if (!string.IsNullOrEmpty(effectDescription.On) && contextstring.Contains(effectDescription.On))
                {
                    // This clears On on the description object itself before ToString, so that
                    // effect line is rendered without its own target part. Contains is an ordinal,
                    // case-sensitive substring test. For example, an On of "Alpha" inside the
                    // context "Fleet Alpha, Fleet Beta" is cleared.
                    effectDescription.On = string.Empty;
                }
                sb.Append(effectDescription.ToString());

                // Append quest effect context context targets
                if (!string.IsNullOrEmpty(contextstring))
                {
                    sb.Append(" ");
                    sb.Append(Gui.Localize("%On"));
                    sb.Append(" ");
                    sb.Append(contextstring);
                }

                if (showDuration)
                {
                    sb.Append(this.BuildDurationString());
                }

                // A line break goes between lines but not after the last one: two effects give two
                // lines with no trailing break.
                if (i < (effectDescriptionList.Count - 1))
                {
                    sb.AppendLine();
                }
            }
        }

        return sb.ToString();
    }

    public virtual bool IsOnGoing()
    {
        // A base action is never ongoing. The timed subclasses return true only when the action is
        // not a preview and turns remain.
        return false;
    }

    #endregion

    #region Packable ( / Unpackable )

    public virtual void Pack(BinaryWriter writer)
    {
        // The order is fixed: the flag, then the two keys as length-prefixed strings. Unpack reads
        // them back in this order, and every subclass writes its own fields after this call.
        writer.Write(this.IsPreview);
        writer.Write(this.LocalizationKey);
        writer.Write(this.ContextLocalizationKey);
    }

    public virtual void Unpack(BinaryReader reader)
    {
        this.IsPreview = reader.ReadBoolean();
        this.LocalizationKey = reader.ReadString();
        this.ContextLocalizationKey = reader.ReadString();
    }

    #endregion
}

/// <summary>
/// Shows one line with the amount, prefixed by a plus sign, and lists the target fleets by name.
/// </summary>
public class QuestActionDescription_AddExperienceToFleets : QuestActionDescription
{
    public QuestActionDescription_AddExperienceToFleets()
    {
    }

    public QuestActionDescription_AddExperienceToFleets(bool isPreview, string localizationKey, string contextLocalizationKey, int amount, GameEntityGUID[] targets) :
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        // Targets must not be null, because the context builder and Pack both read its Length.
        Game.AssertNotNull(targets);

        this.Targets = targets;
        Amount = amount;
    }

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Amount goes after the base attributes. Targets is stored separately as an element.
        this.Amount = serializer.SerializeAttribute<int>("Amount", this.Amount);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Targets = serializer.SerializeElement<GameEntityGUID>("Targets", this.Targets);
    }

    #endregion

    #region public interface

    /// <summary>
    /// Only the constructor and deserialization set this. After parameterless construction it stays
    /// null until deserialized.
    /// </summary>
    public GameEntityGUID[] Targets { get; private set; }
    public int Amount { get; private set; }

    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        // A context key on the action takes priority; the fleet list is built only when that gives
        // an empty string.
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            StringBuilder sb = new StringBuilder();
            IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepository);
            IGameEntity currentGameEntity;

            // The result looks like "<title> Name1, Name2". The title and its trailing space are
            // written before any target is checked, so an empty Targets array yields just the
            // title and a space.
            string className = Gui.Localize("%ClassGarrisonFleetTitle");
            sb.Append(className);
            sb.Append(" ");
            for (int i = 0; i < this.Targets.Length; i++)
            {
                // If any target is missing from the repository or is not a Fleet, the whole list
                // is dropped and the method returns an empty string. ToGuiString then leaves out
                // the "on" part rather than show a partial list.
                if (!gameEntityRepository.TryGetValue(this.Targets[i], out currentGameEntity))
                {
                    return string.Empty;
                }

                Fleet fleet = currentGameEntity as Fleet;
                if (fleet == null)
                {
                    return string.Empty;
                }

                sb.Append(fleet.LocalizedName);

                if (i < this.Targets.Length - 1)
                {
                    sb.Append(", ");
                }
            }

            result = sb.ToString();
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>();

        string effectLine = null;
        // The sign is added to the text here rather than in the localized string. For example, an
        // Amount of 50 passes "+50" as the argument.
        effectLine = Gui.Localize("%QuestActionDescriptionAddExperienceToFleetsTitle", ("+" + this.Amount));

        ret.Add(new EffectDescription(effectLine));

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // After the base fields come Amount, then the target count, then each GUID as a ulong.
        // Unpack reads exactly this sequence.
        writer.Write(Amount);
        writer.Write(Targets.Length);
        for (int i = 0; i < Targets.Length; i++)
        {
            writer.Write((ulong)Targets[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        Amount = reader.ReadInt32();
        // The count read here sizes a new array, which replaces any earlier Targets.
        int count = reader.ReadInt32();
        Targets = new GameEntityGUID[count];
        for (int i = 0; i < Targets.Length; i++)
        {
            Targets[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    #endregion
}

/// <summary>
/// Effect lines come from parsing a named simulation descriptor from the database. The context
/// shows a class title taken from the first target, followed by the names of all targets.
/// </summary>
public class QuestActionDescription_ApplyDescriptor : QuestActionDescription
{
    public QuestActionDescription_ApplyDescriptor()
    {
    }

    public QuestActionDescription_ApplyDescriptor(bool isPreview, string localizationKey, string contextLocalizationKey, StaticString descriptorName, GameEntityGUID[] targets) : 
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        // Targets must not be null; the context builder also indexes its first entry.
        Game.AssertNotNull(targets);

        this.Targets = targets;
        this.DescriptorName = descriptorName;
    }

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // DescriptorName is stored before Targets. Both are elements, so this class adds no
        // attributes of its own.
        this.DescriptorName = serializer.SerializeElement<StaticString>("DescriptorName", this.DescriptorName);
        this.Targets = serializer.SerializeElement<GameEntityGUID>("Targets", this.Targets);
    }

    #endregion

    #region public interface

    public GameEntityGUID[] Targets { get; private set; }

    public StaticString DescriptorName { get; private set; }

    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        // A context key on the action takes priority; the class-and-name text is built only when
        // that gives an empty string.
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            StringBuilder sb = new StringBuilder();
            IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepository);

            SimulationObject simulationObject = null;
            IGameEntity currentGameEntity;
            // Only Targets[0] decides the class title, so Targets must hold at least one entry.
            // When targets are of different types, they all carry the first one's class title.
            if (!gameEntityRepository.TryGetValue(this.Targets[0], out currentGameEntity))
            {
                return string.Empty;
            }

            // Build context for classes
            var gameEntitySimulationObject = currentGameEntity as SimulationObjectWrapper;
            // The simulation object comes either from the entity being a wrapper or from it
            // exposing a provider. When neither applies, no title is written and the names follow
            // with no prefix.
            if (gameEntitySimulationObject != null)
            {
                simulationObject = gameEntitySimulationObject.SimulationObject;
            }
            else
            {
                var gameEntityHasSimulationObject = currentGameEntity as ISimulationObjectProvider;
                if (gameEntityHasSimulationObject != null)
                {
                    simulationObject = gameEntityHasSimulationObject.SimulationObject;
                }
            }
            if (simulationObject != null)
            {
                var classSimulationNameDefinition = simulationObject.GetDescriptorNameFromType("Class");
                // The title key is "%" plus the class descriptor name plus "Title". For example, a
                // descriptor named ClassFleet looks up "%ClassFleetTitle".
                string className = Gui.Localize("%" + classSimulationNameDefinition + "Title");
                sb.Append(className);

                // When the first target is an Empire, the text stops after the class title and no
                // names are listed.
                if (currentGameEntity is Empire)
                {
                    // For now Empires do not have localized names.
                    return sb.ToString();
                }
                
                sb.Append(" ");
            }
            
            // The loop looks up Targets[0] again along with the rest. If any target is missing or
            // lacks ILocalizedNameProvider, the method returns an empty string, even after a title
            // has been written.
            for (int i = 0; i < this.Targets.Length; i++)
            {
                if (!gameEntityRepository.TryGetValue(this.Targets[i], out currentGameEntity))
                {
                    return string.Empty;
                }

                ILocalizedNameProvider provider = currentGameEntity as ILocalizedNameProvider;
                if (provider == null)
                {
                    return string.Empty;
                }

                sb.Append(provider.LocalizedName);

                if (i < this.Targets.Length - 1)
                {
                    sb.Append(", ");
                }
            }

            result = sb.ToString();
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>();
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);

        SimulationDescriptor descriptor = null;
        // If the descriptor name is not in the database, the list stays empty. ToGuiString then
        // logs its warning and shows nothing unless LocalizationKey is set.
        if (database.TryGetValue(this.DescriptorName, out descriptor))
        {
            SimulationEffectParser parser = new SimulationEffectParser();
            parser.ParseSimulationDescriptor(descriptor, ref ret, "ClassEmpire", new Tags(), false);
        }
        
        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // The StaticString is written through its string conversion, and Unpack casts it back the
        // same way.
        writer.Write((string)this.DescriptorName);
        writer.Write(this.Targets.Length);
        for (int i = 0; i < this.Targets.Length; i++)
        {
            writer.Write((ulong)this.Targets[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        DescriptorName = (StaticString)reader.ReadString();
        int count = reader.ReadInt32();
        Targets = new GameEntityGUID[count];
        for (int i = 0; i < Targets.Length; i++)
        {
            Targets[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    #endregion
}

public class QuestActionDescription_ApplyQuestEffect : QuestActionDescription
{
    /// <summary>
    /// Holds the definition found for EffectName. EffectDefinition fills it on the first successful
    /// lookup, and it is never reset afterwards, even when EffectName changes.
    /// </summary>
    private QuestEffectDefinition cachedEffectDefinition;

    public QuestActionDescription_ApplyQuestEffect()
    {
    }

    public QuestActionDescription_ApplyQuestEffect(bool isPreview, string localizationKey, string contextLocalizationKey, StaticString effectName, QuestEffectContext context, ulong questInstanceGUID, GameEntityGUID effectGUID)
        : base(isPreview, localizationKey, contextLocalizationKey)
    {
        // A context and a non-empty effect name are required. BuildContextString reads Context
        // without a null check, and the definition lookup depends on the name.
        Game.AssertNotNull(context);
        Game.Assert(!StaticString.IsNullOrEmpty(effectName));

        this.Context = context;
        this.EffectName = effectName;
        this.QuestInstanceGUID = questInstanceGUID;
        this.EffectGUID = effectGUID;
    }

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.EffectName = serializer.SerializeAttribute<StaticString>("EffectName", this.EffectName);
        // The property is stored under the attribute name "QuestGUID", so saved data depends on
        // that key rather than on the property name.
        this.QuestInstanceGUID = serializer.SerializeAttribute<ulong>("QuestGUID", this.QuestInstanceGUID);
        this.EffectGUID = serializer.SerializeAttribute<GameEntityGUID>("EffectGUID", this.EffectGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Context = serializer.SerializeElement<QuestEffectContext>("Context", this.Context, SerializationOption.Polymorphic);
    }

    #endregion

    #region public interface

    public override int Duration
    {
        get
        {
            // Stays -1 when the live effect cannot be found. BuildDurationString then prints
            // nothing, and IsOnGoing returns false.
            int duration = -1;
            // Previews and effects without a valid GUID take the fixed length from the definition;
            // otherwise the live effect's RemainingTurns is used. For example, a definition length
            // of 5 with 2 turns left shows 5 in the preview and 2 once the effect is live.
            if (this.IsPreview || !EffectGUID.IsValid)
            {
                Game.AssertNotNull(EffectDefinition);
                duration = EffectDefinition.Duration;
            }
            else
            {
                IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
                Game.AssertNotNull(questManagementService);

                QuestEffect effect = questManagementService.GetEffect(EffectGUID);
                if (effect != null)
                {                        
                    duration = effect.RemainingTurns;
                }
            }

            return duration;
        }
    }

    public QuestEffectContext Context { get; private set; }
    
    public StaticString EffectName { get; private set; }

    public QuestEffectDefinition EffectDefinition
    {
        get
        {
            // A failed lookup is not cached, so every later access queries the database again,
            // logs the error again and returns null.
            if (cachedEffectDefinition == null)
            {
                IDatabase<QuestEffectDefinition> database = Databases.GetDatabase<QuestEffectDefinition>(false);
                QuestEffectDefinition definition;

                if (database.TryGetValue(this.EffectName, out definition))
                {
                    cachedEffectDefinition = definition;
                }
                else
                {
                    Quest.LogError("[Quests] Could not retrieve quest effect named {0} from the database !", this.EffectName);
                }
            }

            return cachedEffectDefinition;
        }
    }

    public ulong QuestInstanceGUID { get; private set; }

    public GameEntityGUID EffectGUID { get; private set; }

    public override bool IsOnGoing()
    {
        // A live action counts as ongoing only while its duration is positive. Both a zero and the
        // -1 for a missing effect count as finished.
        return !IsPreview && Duration > 0;
    }
    
    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        string result = base.BuildContextString();
        
        // We only build the default contextual information if the action itself didn't have information to use for it.
        if (string.IsNullOrEmpty(result))
        {
            // The generated text comes entirely from the context object, which must be set by the
            // constructor or by deserialization.
            result = Context.BuildContextString();
        }

        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        QuestEffectDefinition definition = this.EffectDefinition;
        Game.AssertNotNull(definition);
        List<EffectDescription> ret = new List<EffectDescription>();

        // Only add-descriptors definitions can be rendered here; any other definition type fails
        // this assertion.
        QuestEffectAddDescriptorsDefinition questEffectAddDescriptorsDefinition = definition as QuestEffectAddDescriptorsDefinition;
        Game.AssertNotNull(questEffectAddDescriptorsDefinition);

        SimulationEffectParser simulationDescriptorParser = new SimulationEffectParser();
        // The parser appends its lines to ret through the ref parameter, so an effect that
        // produces no lines leads to the empty-list warning in ToGuiString.
        simulationDescriptorParser.ParseDescriptorEffectProvider(questEffectAddDescriptorsDefinition, ref ret, null, true, false);

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((string)this.EffectName);
        writer.Write(this.QuestInstanceGUID);
        writer.Write((ulong)this.EffectGUID);
        // The context's full type name is written before its own bytes, so Unpack can rebuild the
        // right subclass before calling that subclass's Unpack.
        writer.Write(this.Context.GetType().FullName);
        this.Context.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EffectName = (StaticString)reader.ReadString();
        QuestInstanceGUID = reader.ReadUInt64();
        EffectGUID = (GameEntityGUID)reader.ReadUInt64();
        string typeName = reader.ReadString();
        // Type.GetType with a name that is not assembly-qualified searches only the calling
        // assembly and the core library. A context type must resolve that way, be concrete and
        // derive from QuestEffectContext; otherwise Context keeps its previous value.
        Type contextType = Type.GetType(typeName);
        if (contextType != null && !contextType.IsAbstract && typeof(QuestEffectContext).IsAssignableFrom(contextType))
        {
            // GetUninitializedObject creates the object without running constructors or field
            // initializers, so the context's Unpack must restore every field it needs.
            QuestEffectContext context = FormatterServices.GetUninitializedObject(contextType) as QuestEffectContext;
            context.Unpack(reader);
            Context = context;
        }
    }

    #endregion
}
/// <summary>
/// Turns a signed Amount into a heal or damage line, and lists the target fleets by name.
/// </summary>
public class QuestActionDescription_HealFleets : QuestActionDescription
{
    public QuestActionDescription_HealFleets()
    {
    }

    public QuestActionDescription_HealFleets(bool isPreview, string localizationKey, string contextLocalizationKey, int amount, GameEntityGUID[] targets) :
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        // Targets must not be null, because the context builder and Pack both read its Length.
        Game.AssertNotNull(targets);

        this.Targets = targets;
        Amount = amount;
    }

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.Amount = serializer.SerializeAttribute<int>("Amount", this.Amount);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Targets = serializer.SerializeElement<GameEntityGUID>("Targets", this.Targets);
    }

    #endregion

    #region public interface

    public GameEntityGUID[] Targets { get; private set; }
    public int Amount { get; private set; }

    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            StringBuilder sb = new StringBuilder();
            IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepository);
            IGameEntity currentGameEntity;

            // Unlike the experience action, this accepts any target that provides a localized
            // name, not only Fleet instances. Any missing target or target without a name still
            // makes the whole result empty.
            string className = Gui.Localize("%ClassGarrisonFleetTitle");
            sb.Append(className);
            sb.Append(" ");
            for (int i = 0; i < this.Targets.Length; i++)
            {
                if (!gameEntityRepository.TryGetValue(this.Targets[i], out currentGameEntity))
                {
                    return string.Empty;
                }

                ILocalizedNameProvider provider = currentGameEntity as ILocalizedNameProvider;
                if (provider == null)
                {
                    return string.Empty;
                }

                sb.Append(provider.LocalizedName);

                if (i < this.Targets.Length - 1)
                {
                    sb.Append(", ");
                }
            }

            result = sb.ToString();
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>();
        
        string effectLine = string.Empty;
        // The sign picks the key. For example, -20 uses the damage key with 20, 30 uses the heal
        // key with 30, and zero takes the heal key.
        if (this.Amount < 0)
        {
            int quantity = -Amount;
            effectLine += Gui.Localize("%QuestActionDescriptionDamageFleetsTitle", quantity);
        }
        else
        {
            effectLine += Gui.Localize("%QuestActionDescriptionHealFleetsTitle", Amount);
        }

        ret.Add(new EffectDescription(effectLine));

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // After the base fields come Amount, the target count and each GUID as a ulong, matching
        // Unpack.
        writer.Write(this.Amount);
        writer.Write(this.Targets.Length);
        for (int i = 0; i < this.Targets.Length; i++)
        {
            writer.Write((ulong)this.Targets[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.Amount = reader.ReadInt32();
        int count = reader.ReadInt32();
        this.Targets = new GameEntityGUID[count];
        for (int i = 0; i < this.Targets.Length; i++)
        {
            this.Targets[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    #endregion
}

/// <summary>
/// Shows a single fixed line; the context names the star system or special node that the spawn
/// refers to.
/// </summary>
public class QuestActionDescription_SpawnFleet : QuestActionDescription
{
    public QuestActionDescription_SpawnFleet()
    {
    }

    public QuestActionDescription_SpawnFleet(bool isPreview, string localizationKey, string contextLocalizationKey, GameEntityGUID systemGUID) :
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        Game.AssertNotNull(systemGUID.IsValid);

        this.SystemGUID = systemGUID;
    }

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // SystemGUID is the only field this class adds, and it is stored as an attribute.
        this.SystemGUID = serializer.SerializeAttribute<GameEntityGUID>("SystemGUID", this.SystemGUID);
    }

    #endregion

    #region public interface

    public GameEntityGUID SystemGUID { get; private set; }

    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            StringBuilder sb = new StringBuilder();
            GameEntityGUID systemGUID = this.SystemGUID;
            IGameEntity gameEntity;
            IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepository);
            // A star system or special node produces "<title> <name>". Any other entity type logs
            // a warning and returns an empty string. A missing entity logs an error, and the empty
            // builder also yields an empty string.
            if (gameEntityRepository.TryGetValue(systemGUID, out gameEntity))
            {
                StarSystemNode system = gameEntity as StarSystemNode;
                SpecialNode specialNode = gameEntity as SpecialNode;

                if (system != null)
                {
                    sb.Append(Gui.Localize("%ClassStarSystemTitle"));
                    sb.Append(" ");
                    sb.Append(system.LocalizedName);
                }
                else if (specialNode != null)
                {
                    // For a special node, the title comes from its definition name through
                    // GetLocalizedTitle rather than from a fixed key.
                    sb.Append(Gui.GetLocalizedTitle(specialNode.SpecialNodeDefinition.Name));
                    sb.Append(" ");
                    sb.Append(specialNode.LocalizedName);
                }
                else
                {
                    Game.LogWarning("Action_SpawnFleet description : the fleet spawned around a node which is not a known game node type !");
                    return string.Empty;
                }
            }
            else
            {
                Game.LogError("Could not retrieve entity #{0}", systemGUID);
            }
            result = sb.ToString();
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>()
        {
            new EffectDescription(Gui.Localize("%QuestActionDescriptionSpawnFleetTitle"))
        };

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // Only the GUID follows the base fields, written as a ulong and read back with the
        // matching cast.
        writer.Write((ulong)this.SystemGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.SystemGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #endregion
}

/// <summary>
/// Shows a line with the localized hero name; the context is only the empire class title.
/// </summary>
public class QuestActionDescription_SpawnHero : QuestActionDescription
{
    public QuestActionDescription_SpawnHero()
    {
    }

    public QuestActionDescription_SpawnHero(bool isPreview, string localizationKey, string contextLocalizationKey, int empireIndex, StaticString heroDefinition) :
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        // The hero definition name must be non-empty, because BuildEffectDescriptions derives the
        // title key from it.
        Game.Assert(!StaticString.IsNullOrEmpty(heroDefinition));

        this.HeroDefinitionName = heroDefinition;
        this.EmpireIndex = empireIndex;
    }

    #region ISerializable Members

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.HeroDefinitionName = serializer.SerializeElement<StaticString>("HeroDefinitionName", this.HeroDefinitionName);
        // Both values are stored as elements, including the int, and after the base elements.
        this.EmpireIndex = serializer.SerializeElement<int>("EmpireIndex", this.EmpireIndex);
    }

    #endregion

    #region public interface

    public int EmpireIndex { get; private set; }

    public StaticString HeroDefinitionName { get; private set; }

    // Build the format string tha describes quest's action additional context
    public override string BuildContextString()
    {
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(gameService);

            // The index is only range-checked; the context never names the empire itself. For
            // example, an EmpireIndex of -1 logs an error and leaves the result empty.
            if (this.EmpireIndex >= 0 && this.EmpireIndex < game.Empires.Length)
            {
                result = Gui.Localize("%ClassEmpireTitle");
            }
            else
            {
                Game.LogError("Action_SpawnHero : the empire index is invalid ({0})", this.EmpireIndex);
            }
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>();

        // The title key is derived from the definition name and localized first, then passed as
        // the argument to the spawn line.
        string heroLocalizedName = Gui.Localize(Gui.GetTitle(this.HeroDefinitionName));
        ret.Add(new EffectDescription(Gui.Localize("%QuestActionDescriptionSpawnHeroTitle", heroLocalizedName)));

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // EmpireIndex is written before the name, and Unpack reads them in that order.
        writer.Write(this.EmpireIndex);
        writer.Write((string)this.HeroDefinitionName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EmpireIndex = reader.ReadInt32();
        this.HeroDefinitionName = reader.ReadString();
    }

    #endregion
}

/// <summary>
/// Version 1 adds StartTurn and endTurn to element serialization; the version number read in
/// SerializeElements decides whether they are present.
/// </summary>
[SerializationVersion(1)]
public class QuestActionDescription_TriggerPopulationEvent : QuestActionDescription
{
    /// <summary>
    /// The absolute turn at which the event ends. Duration is computed from it against the current
    /// turn every time it is read.
    /// </summary>
    private int endTurn;
    public QuestActionDescription_TriggerPopulationEvent()
    {
    }

    public QuestActionDescription_TriggerPopulationEvent(bool isPreview, string localizationKey, string contextLocalizationKey, int empireIndex, GameEntityGUID targetGUID, string populationEventDefinitionName) :
        base(isPreview, localizationKey, contextLocalizationKey)
    {
        Game.Assert(!StaticString.IsNullOrEmpty(populationEventDefinitionName));

        this.EmpireIndex = empireIndex;
        this.TargetGUID = targetGUID;
        this.PopulationEventDefinitionName = populationEventDefinitionName;

        IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        PopulationEventDefinition populationEventDefinition;

        // If the service, the database or the definition is missing, StartTurn and endTurn stay 0,
        // so Duration stays 0 and the action is never ongoing.
        if (endTurnService != null && database != null && database.TryGetValue(populationEventDefinitionName, out populationEventDefinition))
        {
            StartTurn = endTurnService.Turn;
            this.endTurn = this.StartTurn + populationEventDefinition.Duration;
        }
    }

    #region ISerializable Members

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.PopulationEventDefinitionName = serializer.SerializeElement<StaticString>("PopulationEventDefinitionName", this.PopulationEventDefinitionName);
        this.TargetGUID = serializer.SerializeElement<GameEntityGUID>("TargetGUID", this.TargetGUID);
        this.EmpireIndex = serializer.SerializeElement<int>("EmpireIndex", this.EmpireIndex);
        var versionNumber = versionProvider.GetVersionNumber();
        // Data saved at version 0 has no turn fields, so they stay at 0. Duration then evaluates
        // to Max(0 - current turn, 0).
        if (versionNumber >= 1)
        {
            this.StartTurn = serializer.SerializeElement<int>("StartTurn", this.StartTurn);
            this.endTurn = serializer.SerializeElement<int>("endTurn", this.endTurn);
        }
    }

    #endregion

    #region public interface

    public int EmpireIndex { get; private set; }

    public GameEntityGUID TargetGUID { get; private set; }

    public StaticString PopulationEventDefinitionName { get; private set; }

    public int StartTurn { get; private set; }
    
    public override int Duration
    {
        get
        {
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();

            // endTurnService can be null when loading a game
            if (endTurnService != null)
            {
                // For example, StartTurn 10 with a definition duration of 5 gives endTurn 15. Turn
                // 12 then yields 3, and turn 17 yields 0 rather than -2.
                return Math.Max(this.endTurn - endTurnService.Turn, 0);
            }

            return 0;
        }
    }

    public override bool IsOnGoing()
    {
        // True only for a non-preview action whose end turn is still ahead of the current turn.
        return !IsPreview && Duration > 0;
    }

    public override string BuildContextString()
    {
        string result = base.BuildContextString();

        if (string.IsNullOrEmpty(result))
        {
            StringBuilder sb = new StringBuilder();
            GameEntityGUID targetGUID = this.TargetGUID;
            IGameEntity gameEntity;
            IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepository);
            // A colonized system or planet produces "<title> <name>", and an empire produces only
            // its title. Any other type logs an error and leaves the builder empty, so the result
            // is empty.
            if (gameEntityRepository.TryGetValue(targetGUID, out gameEntity))
            {
                ColonizedStarSystem starSystem = gameEntity as ColonizedStarSystem;
                ColonizedPlanet colonizedPlanet = gameEntity as ColonizedPlanet;
                Empire empire = gameEntity as Empire;

                if (starSystem != null)
                {
                    sb.Append(Gui.Localize("%ClassColonizedStarSystemTitle"));
                    sb.Append(" ");
                    sb.Append(starSystem.LocalizedName);
                }
                else if (colonizedPlanet != null)
                {
                    sb.Append(Gui.Localize("%ClassColonizedPlanetTitle"));
                    sb.Append(" ");
                    sb.Append(colonizedPlanet.LocalizedName);
                }
                else if (empire != null)
                {
                    sb.Append(Gui.Localize("%ClassEmpireTitle"));
                }
                else
                {
                    Game.LogError("Action_TriggerPopulationEvent description : the entity {0} is of an invalid type", targetGUID);
                }
            }
            else
            {
                // A missing entity is only a warning here, and the empty builder still produces an
                // empty result.
                Game.LogWarning("Could not retrieve entity #{0} for {1}", targetGUID, this.GetType().ToString());
            }
            result = sb.ToString();
        }
        return result;
    }

    public override List<EffectDescription> BuildEffectDescriptions()
    {
        List<EffectDescription> ret = new List<EffectDescription>();

        // The single effect line is the event's localized GUI title. With no GUI element the list
        // stays empty and the error is logged.
        GuiElement guiData = Gui.GetGuiElement(this.PopulationEventDefinitionName);
        if (guiData != null)
        {
            ret.Add(new EffectDescription(Gui.Localize(guiData.Title)));
        }
        else
        {
            // The event has no title, this should not happen as Title exist for all events.
            Quest.LogError("[Quests] Action_TriggerPopulationEvent description : the population event named {0} has no associated GUIElement", this.PopulationEventDefinitionName);
        }

        return ret;
    }

    #endregion

    #region Packable ( / Unpackable )

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.EmpireIndex);
        writer.Write((string)this.PopulationEventDefinitionName);
        writer.Write((ulong)this.TargetGUID);
        // The turn fields are always packed, unlike element serialization where they depend on the
        // version. Unpack always reads them.
        writer.Write(this.StartTurn);
        writer.Write(this.endTurn);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EmpireIndex = reader.ReadInt32();
        // The string read here is assigned to the StaticString property through its conversion,
        // matching the cast used in Pack.
        this.PopulationEventDefinitionName = reader.ReadString();
        this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
        this.StartTurn = reader.ReadInt32();
        this.endTurn = reader.ReadInt32();
    }

    #endregion
}
