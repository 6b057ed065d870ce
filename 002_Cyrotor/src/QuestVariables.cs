/*
 * Stores quest variables and reads the XML definitions that describe them.
 * QuestVariableRepositoryExtended adds "global" variables: it keeps only their names, reads their
 * values from the quest management service state for the first target empire, and listens to their
 * ValueChanged events. When one of those values changes, it copies the new value to the same-named
 * variable of every target empire without raising further events. QuestVariable holds one value
 * and raises ValueChanged when the value is replaced. When saved, a variable that holds a sequence
 * of game entities is written as GUIDs, which Load resolves back to entities after reading. The
 * definition classes are filled by XmlSerializer: a plain int, string or query value, a droplist
 * name, an interpreted expression, or a localized-name query.
 */
using Cyrotor;
using Cyrotor.Query;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Query.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Adds global variables on top of the base repository. Values live in the quest management service
/// state for each empire: TargetEmpires[0] is the source that is read and watched, and the other
/// target empires receive copies. Call Initialize on a new repository, or Load after reading it,
/// then Release to detach the event handlers.
/// </summary>
public class QuestVariableRepositoryExtended : QuestVariableRepository
{
    #region Fields (2) 

    /// <summary>
    /// Global variable names in insertion order, saved as "GlobalVariablesNames". Nothing here
    /// removes duplicates, so a name added twice is listed twice.
    /// </summary>
    private List<string> globalVariableNames;
    /// <summary>
    /// Created on first read of GlobalVariableNames as a read-only view of the list, not a copy, so
    /// later Add and Clear calls show through it.
    /// </summary>
    private ReadOnlyCollection<string> globalVariableNamesReadOnly;

    #endregion Fields 

    #region Constructors (1) 

    public QuestVariableRepositoryExtended()
    {
        // TargetEmpires stays null until Initialize or Load runs, and Initialize asserts on this.
        this.globalVariableNames = new List<string>();
        this.globalVariableNamesReadOnly = null;
    }

    #endregion Constructors 

    #region Methods (11) 

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);		
    }
	 
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Both members are read back in read mode; only the empire indexes are stored, and Load
        // turns them back into Empire objects.
        this.globalVariableNames = serializer.SerializeElement<string>("GlobalVariablesNames", this.globalVariableNames);
        this.TargetEmpireIndexes = serializer.SerializeElement<int>("TargetEmpires", this.TargetEmpireIndexes);
    }

    #endregion Methods 

    #region Public Properties (3)

    /// <summary>
    /// Position 0 is the empire whose global variables are read and subscribed to; every entry,
    /// including position 0, receives copies in GlobalVariable_ValueChanged.
    /// </summary>
    public Empire[] TargetEmpires { get; private set; }

    /// <summary>
    /// Holds the same entries as TargetEmpires, each replaced by its Empire.Index; this is the form
    /// that is saved and reloaded.
    /// </summary>
    public int[] TargetEmpireIndexes { get; private set; }

    /// <summary>
    /// Lazy iterator: global variables come first, then the base variables. Globals are looked up
    /// when enumeration starts, so they reflect the current state, and a name listed twice is
    /// yielded twice.
    /// </summary>
    public override IEnumerable<QuestVariable> AllQuestVariables
    {
        get
        {
            IEnumerable<QuestVariable> globals = this.GetGlobalVariables();
            if (globals != null)
            {
                foreach (QuestVariable variable in globals)
                {
                    yield return variable;
                }
            }

            foreach (QuestVariable variable in base.AllQuestVariables)
            {
                yield return variable;
            }
        }
    }

    #endregion Public Properties 

    #region Properties (1) 

    public ReadOnlyCollection<string> GlobalVariableNames
    {
        get
        {
            // The view is built once and then reused on later calls.
            if (this.globalVariableNamesReadOnly == null)
            {
                this.globalVariableNamesReadOnly = this.globalVariableNames.AsReadOnly();
            }

            return this.globalVariableNamesReadOnly;
        }
    }

    #endregion Properties 

    #region Public Methods (4) 

    /// <summary>
    /// Linear scan with ordinal string equality over the name list only; it returns true even when
    /// no variable with that name exists in the service state.
    /// </summary>
    public bool HasGlobalVariable(string variableName)
    {
        for (int iVariableName = 0; iVariableName < this.GlobalVariableNames.Count; iVariableName++)
        {
            if (this.GlobalVariableNames[iVariableName] == variableName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The name is appended even if it is already listed. Before targets are set, only the name is
    /// stored, and Initialize or Load later subscribes to every listed name. After that point, this
    /// call subscribes to the new name itself.
    /// </summary>
    public void AddGlobalVariable(string globalVariableName)
    {
        this.globalVariableNames.Add(globalVariableName);

        if ((this.TargetEmpires != null) && (this.TargetEmpires.Length > 0))
        {
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            Game.AssertNotNull(questManagementService);

            // The variable is expected to already exist for the first target empire; the assertion
            // reports when it does not.
            QuestVariable variable = questManagementService.State.RetrieveGlobalVariable(this.TargetEmpires[0].Index, globalVariableName);
            Game.AssertNotNull(variable);

            variable.ValueChanged += new QuestVariable.OnValueChanged(this.GlobalVariable_ValueChanged);
        }
    }

    /// <summary>
    /// Deferred iterator: the service is fetched on the first MoveNext. Names that do not resolve
    /// for the first target empire are skipped, and the sequence is empty when there are no names
    /// or no target empires.
    /// </summary>
    public IEnumerable<QuestVariable> GetGlobalVariables()
    {
        if (this.GlobalVariableNames.Count > 0 && (this.TargetEmpires != null) && (this.TargetEmpires.Length > 0))
        {
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            Game.AssertNotNull(questManagementService);

            for (int indexGlobalVariable = 0; indexGlobalVariable < this.GlobalVariableNames.Count; indexGlobalVariable++)
            {
                QuestVariable globalVariable = questManagementService.State.RetrieveGlobalVariable(this.TargetEmpires[0].Index, this.GlobalVariableNames[indexGlobalVariable]);
                if (globalVariable != null)
                {
                    yield return globalVariable;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Base variables win, so a local variable hides a global one of the same name. The fallback
    /// looks up any name in the first empire's state, not only listed names: a name "X" that is
    /// absent from the base and from GlobalVariableNames but present in the state is still
    /// returned.
    /// </summary>
    public override QuestVariable GetVariableByName(string variableName)
    {
        QuestVariable variable = base.GetVariableByName(variableName);
        if (variable != null)
        {
            return variable;
        }

        if ((this.TargetEmpires != null) && (this.TargetEmpires.Length > 0))
        {
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            Game.AssertNotNull(questManagementService);

            QuestVariable globalVariable = questManagementService.State.RetrieveGlobalVariable(this.TargetEmpires[0].Index, variableName);
            if (globalVariable != null)
            {
                return globalVariable;
            }
        }

        return null;
    }

    /// <summary>
    /// A null array leaves the repository uninitialized. An empty array is stored as non-null, so a
    /// second Initialize still asserts, but no indexes are filled and nothing is subscribed.
    /// </summary>
    public void Initialize(Empire[] targetEmpires)
    {
        Game.Assert(this.TargetEmpires == null, "Cannot initialize QuestVariableRepositoryExtended, which is already initialized !");
        this.TargetEmpires = targetEmpires;

        if (this.TargetEmpires != null && this.TargetEmpires.Length > 0)
        {
            this.TargetEmpireIndexes = new int[this.TargetEmpires.Length];
            for (int indexTargetEmpire = 0; indexTargetEmpire < this.TargetEmpires.Length; indexTargetEmpire++)
            {
                this.TargetEmpireIndexes[indexTargetEmpire] = this.TargetEmpires[indexTargetEmpire].Index;
            }

            // Subscribes to every name listed so far; names added later subscribe themselves in
            // AddGlobalVariable.
            this.RegisterGlobalVariableEvents(this.TargetEmpires, true);
        }
    }
    #endregion Public Methods 

    #region Override Methods (2) 

    /// <summary>
    /// Runs after deserialization. Each saved index is used as a position in game.Empires. If the
    /// game service or its empire list is missing, TargetEmpires keeps its previous value (null on
    /// a freshly read object) and nothing is subscribed.
    /// </summary>
    public override void Load()
    {
        base.Load();

        if ((this.TargetEmpireIndexes != null) && (this.TargetEmpireIndexes.Length > 0))
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService == null ? null : gameService.Game as Game;
            if ((game != null) && (game.Empires != null))
            {
                this.TargetEmpires = new Empire[this.TargetEmpireIndexes.Length];
                for (int indexTargetEmpire = 0; indexTargetEmpire < this.TargetEmpireIndexes.Length; indexTargetEmpire++)
                {
                    this.TargetEmpires[indexTargetEmpire] = game.Empires[this.TargetEmpireIndexes[indexTargetEmpire]];
                }
            }
        }

        if (this.TargetEmpires != null && this.TargetEmpires.Length > 0)
        {
            this.RegisterGlobalVariableEvents(this.TargetEmpires, true);
        }
    }

    /// <summary>
    /// Handlers are detached first, while the empires and names are still set. Clearing either one
    /// first would make RegisterGlobalVariableEvents find nothing and leave the handlers attached.
    /// </summary>
    public override void Release()
    {
        this.RegisterGlobalVariableEvents(this.TargetEmpires, false);
        this.TargetEmpires = null;
        this.globalVariableNames.Clear();
    }

    #endregion Override Methods 

    #region Private Methods (2) 

    /// <summary>
    /// toggle true subscribes and false unsubscribes. Removal works with a new delegate instance
    /// because delegates with the same target and method compare equal. Nothing happens if the
    /// service is missing. A name that does not resolve triggers the assertion and is then skipped.
    /// </summary>
    private void RegisterGlobalVariableEvents(Empire[] empires, bool toggle)
    {
        if ((empires != null) && (empires.Length > 0))
        {
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            if (questManagementService != null)
            {
                for (int indexGlobalVariable = 0; indexGlobalVariable < this.GlobalVariableNames.Count; indexGlobalVariable++)
                {
                    QuestVariable globalVariable = questManagementService.State.RetrieveGlobalVariable(empires[0].Index, this.GlobalVariableNames[indexGlobalVariable]);
                    Game.AssertNotNull(globalVariable);

                    if (globalVariable != null)
                    {
                        if (toggle)
                        {
                            globalVariable.ValueChanged += new QuestVariable.OnValueChanged(this.GlobalVariable_ValueChanged);
                        }
                        else
                        {
                            globalVariable.ValueChanged -= new QuestVariable.OnValueChanged(this.GlobalVariable_ValueChanged);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the changed value to the same-named variable of each target empire, including the
    /// first. notify is false, so these copies raise no ValueChanged and cannot call this handler
    /// again.
    /// </summary>
    private void GlobalVariable_ValueChanged(QuestVariable variable)
    {
        Game.AssertNotNull(this.TargetEmpires);

        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
        Game.AssertNotNull(questManagementService);

        for (int indexTargetEmpire = 0; indexTargetEmpire < this.TargetEmpires.Length; indexTargetEmpire++)
        {
            QuestVariable targetedVariable = questManagementService.State.RetrieveGlobalVariable(this.TargetEmpires[indexTargetEmpire].Index, variable.Name);
            if (targetedVariable != null)
            {
                targetedVariable.SetValue(variable.Object, false);
            }
        }
    }

    #endregion Private Methods 
}

/// <summary>
/// Adds only the name of a droplist, read from the "Droplist" XML attribute.
/// </summary>
public class QuestDroplistVariableDefinition : QuestVariableDefinition
{
    public QuestDroplistVariableDefinition()
    {
    }

    #region XmlSerialized Public Properties (1) 

    [XmlAttribute("Droplist")]
    public string Droplist { set; get; }

    #endregion XmlSerialized Public Properties 
}

/// <summary>
/// Its value comes from evaluating Expression. With no Target, it is evaluated once; with a Target,
/// it is evaluated once per simulation object in that target set.
/// </summary>
public class QuestInterpretedVariableDefinition : QuestVariableDefinition
{
    #region Constructors (1) 

    public QuestInterpretedVariableDefinition() 
    { 
    }

    #endregion Constructors 

    #region XmlSerialized Public Properties (2) 

    [XmlElement(Type = typeof(string), ElementName = "Expression")]
    public string Expression { get; set; }

    [XmlAttribute]
    public string Target { get; set; }

    #endregion XmlSerialized Public Properties 

    #region Fields (1) 

    /// <summary>
    /// Reverse Polish tokens cached on the first Evaluate; a later change to Expression is not
    /// picked up.
    /// </summary>
    [XmlIgnore]
    private object[] interpreterTokens;

    #endregion Fields 

    #region Public Methods (1) 

    /// <summary>
    /// Without Target, the raw interpreter result is returned. With Target, the targets dictionary
    /// is searched under that key, the expression runs once per wrapper, and only float results are
    /// summed. Example: targets that yield 2f, "a" and 3.5f return 5.5f. If the target set is empty
    /// or no result is a float, the method returns null. A null dictionary or a missing key logs an
    /// error and returns null.
    /// </summary>
    public object Evaluate(InterpreterContext context, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets = null, IEnumerable<QuestVariable> variables = null)
    {
        this.interpreterTokens = this.interpreterTokens ?? Interpreter.TokenizeToReversePolishNotation(this.Expression);

        if (string.IsNullOrEmpty(this.Target))
        {
            // Loading variables into the shared context and executing must not interleave with
            // another caller, so both steps happen under the same lock.
            lock (context)
            {
                QuestManager.LoadInterpreterVariables(context, variables, null);
                return Interpreter.Execute(this.interpreterTokens, context);
            }
        }
        else
        {
            IEnumerable<SimulationObjectWrapper> target = null;

            if (targets != null && targets.TryGetValue((StaticString)this.Target, out target))
            {
                float totalValue = 0;

                bool commited = false;

                foreach (SimulationObjectWrapper targetSimulationObjectWrapper in target)
                {
                    lock (context)
                    {
                        // Each target's simulation object is loaded into the context before its
                        // own execution, so every run sees only that object.
                        QuestManager.LoadInterpreterVariables(context, variables, targetSimulationObjectWrapper.SimulationObject);
                        object result = Interpreter.Execute(this.interpreterTokens, context);

                        if (result is float)
                        {
                            // result is already known to be a float here, so this conversion
                            // yields the same value.
                            totalValue += (float)System.Convert.ChangeType(result, typeof(float));
                            commited = true;
                        }
                    }
                }

                if (commited)
                {
                    return totalValue;
                }

                return null;
            }

            Quest.LogError("[Quests] Cannot find target(s) {0}", this.Target);
            return null;
        }
    }

    #endregion Public Methods 
}

/// <summary>
/// Takes its value from a query for the localized name of Source, and it is always sent to the
/// client.
/// </summary>
public class QuestLocalizationVariableDefinition : QuestVariableDefinition 
{
    public QuestLocalizationVariableDefinition()
    {
    }

    #region XmlSerialized Public Properties (2) 

    [XmlIgnore]
    public string Source { get; private set; }

    /// <summary>
    /// Another XML name for VarName; reading or writing one changes the other.
    /// </summary>
    [XmlAttribute]
    public string LocalizationKey
    {
        get
        {
            return this.VarName;
        }

        set
        {
            this.VarName = value;
        }
    }

    [XmlAttribute("Source")]
    public string XmlSerializableSource
    {
        get
        {
            return this.Source;
        }

        set
        {
            // Setting Source also replaces Query, which clears IsEmpty. Example: Source "Target"
            // gives the query source "Target.$LocalizedName".
            XmlQuery query = new XmlQuery();
            query.XmlSerializableSource = value + ".$LocalizedName";
            this.Query = query;
            this.Source = value;
        }
    }

    #endregion XmlSerialized Public Properties 

    #region Override Properties (1) 

    /// <summary>
    /// Always true, whatever the SendToClient XML attribute says.
    /// </summary>
    [XmlIgnore]
    public override bool SendToClient
    {
        get { return true; }
    }

    #endregion Override Properties 
}

/// <summary>
/// A named value that raises ValueChanged when a different object is assigned. It is saved either
/// as the object itself or as the GUIDs of the game entities it holds.
/// </summary>
public class QuestVariable : ISerializable, ICloneable
{
    #region Constructors (2) 

    public QuestVariable()
    {
    }

    public QuestVariable(string name)
        : this()
    {
        this.Name = name;
    }

    public QuestVariable(string name, object target)
        : this(name)
    {
        this.Object = target;
    }

    /// <summary>
    /// Only Name is stored as an attribute; the value is written by SerializeElements.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
    }

    /// <summary>
    /// The flag is written before the payload and read in the same order. When writing, any
    /// IEnumerable&lt;object&gt; that is not a sequence of IDroppable is saved as entity GUIDs.
    /// Because covariance only applies to reference types, an int[] or a string fails that test and
    /// is saved directly with its type name.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (serializer.Mode == Serializer.SerializationMode.Read) // reading
        {
            bool getObjectDirectly = false;
            getObjectDirectly = serializer.SerializeElement<bool>("GetObjectDirectly", getObjectDirectly);

            if (getObjectDirectly)
            {
                // This assignment goes through the Object setter, so it may log and raise
                // ValueChanged.
                this.Object = serializer.SerializeElement<object>("Object", this.Object, SerializationOption.SerializeTypeName | SerializationOption.Weak);
            }
            else
            {
                // Only the GUIDs are kept at this point; Object stays as it was until Load
                // resolves them.
                this.guids = serializer.SerializeElement<GameEntityGUID>("GUIDs", this.guids);
            }
        }
        else
        {
            IEnumerable<object> objects = this.Object as IEnumerable<object>;
            IEnumerable<IDroppable> droplists = this.Object as IEnumerable<IDroppable>;

            if (objects != null && droplists == null)
            {
                List<GameEntityGUID> guids = new List<GameEntityGUID>();

                foreach (object referencedObject in objects)
                {
                    IGameEntity entity = referencedObject as IGameEntity;

                    if (entity != null)
                    {
                        guids.Add(entity.GUID);
                    }
                    else
                    {
                        // Elements that are not game entities are left out of the GUID list, so
                        // after a reload the sequence no longer contains them.
                        Quest.LogError("[Quests] quest variable {0} could not be serialized because {1} is not a game entity!", this.Name, referencedObject.ToString());
                    }
                }


                serializer.SerializeElement<bool>("GetObjectDirectly", false);
                serializer.SerializeElement<GameEntityGUID>("GUIDs", guids);
            }
            else
            {
                serializer.SerializeElement<bool>("GetObjectDirectly", true);
                // The serializer's return value is assigned back through the Object setter.
                this.Object = serializer.SerializeElement<object>("Object", this.Object, SerializationOption.SerializeTypeName | SerializationOption.Weak);
            }
        }
    }

    /// <summary>
    /// Only acts when read mode stored GUIDs and Object is still null. Each GUID is resolved
    /// through the entity repository, and any GUID that is not found is logged and skipped. The
    /// result is an IEnumerable&lt;object&gt; over the entities that were found.
    /// </summary>
    public void Load()
    {
        if (this.Object == null && this.guids != null)
        {
            IGameEntityRepositoryService serviceGameEntityRepository = Services.GetService<IGameEntityRepositoryService>();

            Game.AssertNotNull(serviceGameEntityRepository);

            List<object> elements = new List<object>();

            for (int i = 0; i < this.guids.Count; i++)
            {
                IGameEntity entity;
                if (serviceGameEntityRepository.TryGetValue(this.guids[i], out entity))
                {
                    elements.Add(entity);
                }
                else
                {
                    Quest.LogError("[Quests] could not load quest variable {0}: game entity with GUID {1} is not in repository", this.Name, this.guids[i]);
                }
            }

            this.Object = elements.AsEnumerable<object>();
        }
    }

    #endregion Constructors 

    #region Events (1) 

    public event OnValueChanged ValueChanged;

    #endregion Events 

    #region Delegates (1) 

    public delegate void OnValueChanged(QuestVariable variable);

    #endregion Delegates 

    #region Fields (1) 

    /// <summary>
    /// Set only when a saved variable with GetObjectDirectly false is read; Load uses it.
    /// </summary>
    private List<GameEntityGUID> guids;
    private object privateObject;

    #endregion Fields 

    #region Properties (1) 

    public string Name { get; set; }

    #endregion Properties 

    #region Public Properties (2) 

    /// <summary>
    /// Shared marker for "no value"; IsEmpty tests reference identity against this instance.
    /// </summary>
    public static NullValue Null = new NullValue();
    /// <summary>
    /// The setter always notifies. In verbose mode it also logs the old and new values.
    /// </summary>
    public object Object 
    {
        get { return this.privateObject; } set 
        {
            if (GameManager.Preferences.QuestVerboseMode)
            {
                Quest.Log("[Quests] Variable '{0}' changed from {1} to {2}", this.Name, this.DebugFormatValue(this.Object), this.DebugFormatValue(value));
            }

            this.SetValue(value, true);
        } 
    }

    #endregion Public Properties 

    #region Public Methods (9) 

    /// <summary>
    /// Shallow copy: the clone shares the same Object reference but has no handlers and no pending
    /// GUIDs.
    /// </summary>
    public object Clone()
    {
        return new QuestVariable(this.Name, this.Object);
    }

    /// <summary>
    /// The comparison is by reference, so boxed values always count as a change: setting 5 and then
    /// 5 again raises ValueChanged twice.
    /// </summary>
    public void SetValue(object value, bool notify)
    {
        object oldValue = this.privateObject;
        this.privateObject = value; 

        if (notify && this.ValueChanged != null && oldValue != value)
        {
            this.ValueChanged(this);
        }
    }

    /// <summary>
    /// True only for the Null marker; a plain null Object is not reported as empty.
    /// </summary>
    public bool IsEmpty()
    {
        return this.Object == Null;
    }

    /// <summary>
    /// A non-string sequence gives its first element, and an empty sequence returns false. Value
    /// types are converted with Convert.ChangeType, and any failure returns false. Example: {3.0,
    /// 4.0} with T int gives 3. Reference types must be assignable from the runtime type of the
    /// value.
    /// </summary>
    public bool TryGetValue<T>(out T value)
    {
        object objectValue = null;
        if (this.Object is IEnumerable && !(this.Object is string))
        {
            IEnumerable enumerableValue = (this.Object as IEnumerable);
            IEnumerator valueEnumerator = enumerableValue.GetEnumerator();
            if (valueEnumerator.MoveNext())
            {
                objectValue = valueEnumerator.Current;
            }
            else
            {
                value = default(T);
                return false;
            }
        }
        else
        {
            objectValue = this.Object;
        }

        if (objectValue == null)
        {
            value = default(T);
            return false;
        }

        Type type = typeof(T);
        if (type.IsValueType)
        {
            try
            {
                value = (T)Convert.ChangeType(objectValue, typeof(T));
                return true;
            }
            catch
            { }

            value = default(T);
            return false;
        }
        else if (type.IsAssignableFrom(objectValue.GetType()))
        {
            value = (T)objectValue;
            return true;
        }
        else
        {
            value = default(T);
            return false;
        }
    }

    /// <summary>
    /// A value that is already IEnumerable&lt;T&gt; is returned as is. Any other sequence is cast
    /// and fully enumerated, so cast errors surface inside the try; Cast only unboxes or casts
    /// references, so boxed ints with T long fail. A single value becomes a one-element list.
    /// </summary>
    public bool TryGetEnumerableValue<T>(out IEnumerable<T> value)
    {
        if (this.Object is IEnumerable<T>)
        {
            value = (IEnumerable<T>)this.Object;
            return true;
        }

        if (this.Object is IEnumerable)
        {
            IEnumerable enumerableValue = (this.Object as IEnumerable);
            try
            {
                IEnumerable<T> convertedValue = enumerableValue.Cast<T>();
                if (convertedValue != null)
                {
                    IEnumerator<T> castEnumerator = convertedValue.GetEnumerator();
                    // Enumerates the whole cast sequence and discards the elements; the only
                    // purpose is to trigger an InvalidCastException here rather than in the
                    // caller.
                    while (castEnumerator.MoveNext())
                    { }

                    value = convertedValue;
                    return true;
                }
            }
            catch
            {
                value = null;
                return false;
            }
        }
        else
        {
            T singleValue = default(T);
            if (this.TryGetValue(out singleValue))
            {
                List<T> coercedValue = new List<T>();
                coercedValue.Add(singleValue);
                value = coercedValue;
                return true;
            }
        }

        value = null;
        return false;
    }

    public override string ToString()
    {
        return "Name: " + this.Name + 
            " Value: " + this.DebugFormatValue(this.Object);
    }

    #endregion Public Methods 

    #region Public Methods (1) 

    /// <summary>
    /// Two sequences are equal when they have the same length and their elements are equal by
    /// object.Equals; other values are compared by object.Equals too. other must not be null.
    /// </summary>
    public bool HasSameValue(QuestVariable other)
    {
        IEnumerable thisEnumerable = this.Object as IEnumerable;
        IEnumerable otherEnumerable = other.Object as IEnumerable;

        // Strings are sequences here and are compared character by character. Example: a List<int>
        // {1, 2} and an int[] {1, 2} are equal, but nested lists are compared by reference through
        // Equals.
        if (thisEnumerable != null && otherEnumerable != null)
        {
            IEnumerator thisEnumerator = thisEnumerable.GetEnumerator();
            IEnumerator otherEnumerator = otherEnumerable.GetEnumerator();
            while (true)
            {
                bool thisMoveNext = thisEnumerator.MoveNext();
                bool otherMoveNext = otherEnumerator.MoveNext();

                if (thisMoveNext != otherMoveNext)
                {
                    return false;
                }

                if (!thisMoveNext && !otherMoveNext)
                {
                    break;
                }

                if (!object.Equals(thisEnumerator.Current, otherEnumerator.Current))
                {
                    return false;
                }
            }

            return true;
        }

        return object.Equals(this.Object, other.Object);
    }

    #endregion Public Methods 

    #region Private Methods (1) 

    /// <summary>
    /// Arrays get their length and comma separators. Other non-string sequences get ", " after
    /// every element, so a List {1, 2} prints as "Enumerable: {1, 2, }". Null elements print as
    /// "null".
    /// </summary>
    private string DebugFormatValue(object value)
    {
        string output = string.Empty;

        if (value == null)
        {
            output = "null";
        }
        else
        {
            Array valueArray = value as Array;
            IEnumerable valueEnumerable = value is string ? null : value as IEnumerable;

            if (valueArray != null)
            {
                output = "Array[" + valueArray.Length + "]: {";
                for (int i = 0; i < valueArray.Length; i++)
                {
                    object values = valueArray.GetValue(i);

                    output += (values != null ? values : "null");

                    if (i < valueArray.Length - 1)
                    {
                        output += ", ";
                    }
                }

                output += "}";
            }
            else if(valueEnumerable != null)
            {
                output = "Enumerable: {";

                foreach (object element in valueEnumerable)
				{
                    output += (element != null ? element : "null");
                    output += ", ";
                }

                output += "}";
            }
            else
            {
                output = value.ToString();
            }
        }

        return output;
    }

    #endregion Private Methods 

    /// <summary>
    /// Marker type that writes no attributes or elements.
    /// </summary>
    public class NullValue : ISerializable
    {
        public NullValue() { }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) { }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) { }
    }
}

/// <summary>
/// Read from XML. IsEmpty stays true until the IntValue or StringValue attribute, or the Query
/// property, supplies a value.
/// </summary>
public class QuestVariableDefinition
{
    #region Constructors (1) 

    public QuestVariableDefinition()
    {
        this.IsEmpty = true;

        this.AutoLockTargets = false;
        this.IgnoreLockedTargets = false;
    }

    #endregion Constructors 

    #region XmlSerialized Public Properties (8) 

    [XmlAttribute(AttributeName = "VarName")]
    public string VarName { get; set; }

    [XmlIgnore]
    public int IntValue { get; set; }

    [XmlIgnore]
    public string StringValue { get; set; }

    /// <summary>
    /// Clears IsEmpty even when the XML gives 0. With the default value 0, XmlSerializer leaves the
    /// attribute out when writing.
    /// </summary>
    [DefaultValue(0)]
    [XmlAttribute(AttributeName = "IntValue")]
    public int XmlSerializableIntValue
    {
        get
        {
            return this.IntValue;
        }

        set
        {
            this.IntValue = value;
            this.IsEmpty = false;
        }
    }

    [DefaultValue(null)]
    [XmlAttribute(AttributeName = "StringValue")]
    public string XmlSerializableStringValue
    {
        get
        {
            return this.StringValue;
        }

        set
        {
            this.StringValue = value;
            this.IsEmpty = false;
        }
    }

    [DefaultValue(false)]
    [XmlAttribute(AttributeName = "SendToClient")]
    public bool XmlSerializableSendToClient { get; set; }

    [DefaultValue(false)]
    [XmlAttribute(AttributeName = "IsGlobal")]
    public bool IsGlobal { get; set; }

    [DefaultValue(false)]
    [XmlAttribute(AttributeName = "OverWriteGlobal")]
    public bool OverWriteGlobal { get; set; }

    [DefaultValue(false)]
    [XmlAttribute(AttributeName = "AutoLockTargets")]
    public bool AutoLockTargets { get; set;  }

    [DefaultValue(false)]
    [XmlAttribute(AttributeName = "IgnoreLockedTargets")]
    public bool IgnoreLockedTargets { get; set; }

    /// <summary>
    /// Maps to element 0 of XmlSerializableQueries. The setter creates a one-element array when
    /// none exists and otherwise overwrites only position 0, keeping any later queries.
    /// </summary>
    [XmlIgnore]
    public IQuery Query
    {
        get
        {
            if (this.XmlSerializableQueries == null)
            {
                return null;
            }

            return this.XmlSerializableQueries[0];
        }

        set
        {
            if (this.XmlSerializableQueries == null)
            {
                this.XmlSerializableQueries = new IQuery[1]; 
            }

            this.XmlSerializableQueries[0] = value;
            this.IsEmpty = false;
        }
    }

    [XmlIgnore]
    public IQuery[] XmlSerializableQueries { get; set; }

    /// <summary>
    /// The XML element name selects the concrete query type. Assigning through here does not clear
    /// IsEmpty; only the Query setter does.
    /// </summary>
    [XmlElement(Type = typeof(XmlQueryAny), ElementName = "Any")]
    [XmlElement(Type = typeof(XmlQueryFirst), ElementName = "First")]
    [XmlElement(Type = typeof(XmlQuery), ElementName = "From")]
    [XmlElement(Type = typeof(XmlQueryLast), ElementName = "Last")]
    [XmlElement(Type = typeof(XmlQueryLimit), ElementName = "Limit")]
    [XmlElement(Type = typeof(XmlQueryCount), ElementName = "Count")]
    [XmlElement(Type = typeof(XmlQueryRandomize), ElementName = "Randomize")]
    public object[] XmlSerializableQueryElements { get { return this.XmlSerializableQueries; } set { this.XmlSerializableQueries = value?.Cast<IQuery>().ToArray(); } }

    #endregion XmlSerialized Public Properties 

    #region XmlIgnore Properties (2) 

    [XmlIgnore]
    public bool IsEmpty { get; private set; }

    /// <summary>
    /// Virtual so that subclasses can force a value; QuestLocalizationVariableDefinition does.
    /// </summary>
    [XmlIgnore]
    public virtual bool SendToClient
    {
        get { return this.XmlSerializableSendToClient; }
    }

    #endregion XmlIgnore Properties 
}
