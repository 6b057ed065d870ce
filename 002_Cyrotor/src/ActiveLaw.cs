/*
 * Tracks one enacted law for a senate as a simulation object. The constructor names the wrapper
 * after the GUID and attaches the ClassLaw descriptor. Apply stamps the current turn, registers
 * the law as a child of the senate, binds the definition's descriptors unless the law is volatile,
 * runs each LawEffect and refreshes the empire. Cancel undoes those steps in a similar order.
 * BeginTurn and PlannedEndTurn hold -1 while the law is inactive. CompareTo orders by GUID, while
 * CompareTo_ForBailiff orders by population support, then by upkeep, then by GUID.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

using Cyrotor.Unity.Gui;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Session;

using Diagnostics = Cyrotor.Diagnostics;

public class ActiveLaw : SimulationObjectWrapper, IComparable, IComparable<ActiveLaw>, IGameEntity
{
    public static class Tags
    {
        public static readonly StaticString FailureVolatile = new StaticString("Volatile");
        public static readonly StaticString FailureNoCancel = new StaticString("NoCancel");
        public static readonly StaticString FailureForced = new StaticString("Forced");
        public static readonly StaticString FailureCost = new StaticString("Cost");
        public static readonly StaticString FailureSameTurn = new StaticString("SameTurn");
    }

    /// <summary>
    /// Key of the simulation descriptor that BuildSimulationObject looks up and attaches when a law
    /// is built with a definition.
    /// </summary>
    private static readonly StaticString SimulationClass = new StaticString("ClassLaw");

    /// <summary>
    /// Owning senate, set by the public constructor or by OnLoad; Apply, Cancel and the bailiff
    /// comparison reach the empire through it.
    /// </summary>
    private Senate senate;

    /// <summary>
    /// Builds a law that is not yet active, because both turns start at -1 until Apply runs; the
    /// wrapper name is "ActiveLaw#" followed by the GUID's string form.
    /// </summary>
    public ActiveLaw(GameEntityGUID guid, Senate senate, LawDefinition lawDefinition)
        : base((StaticString)("ActiveLaw#" + guid))
    {
        this.GUID = guid;
        this.LawDefinition = lawDefinition;
        this.senate = senate;
        this.BeginTurn = -1;
        this.PlannedEndTurn = -1;
        this.BuildSimulationObject();
    }

    /// <summary>
    /// Leaves GUID, definition and senate unset: the senate only arrives through OnLoad and the
    /// definition through SerializeElements, so both must run before Apply, Cancel or
    /// CompareTo_ForBailiff.
    /// </summary>
    protected ActiveLaw()
    {
        this.BeginTurn = -1;
        this.PlannedEndTurn = -1;
    }

    /// <summary>
    /// The cast has no type check, so an argument of another type throws InvalidCastException; null
    /// passes through and yields -1.
    /// </summary>
    public int CompareTo(object obj)
    {
        return this.CompareTo((ActiveLaw)obj);
    }

    public int CompareTo(ActiveLaw other)
    {
        // A null other sorts after this instance, because -1 puts this one first.
        if (other == null)
        {
            return -1;
        }

        if (object.ReferenceEquals(other, this))
        {
            return 0;
        }

        // Distinct instances are ordered by GUID alone, so two laws with equal GUIDs compare as 0.
        return this.GUID.CompareTo(other.GUID);
    }

    /// <summary>
    /// Orders laws by three keys in turn: the population's support for each law's politics,
    /// ascending; then the named resource's upkeep property, with the larger value first; then the
    /// GUID, so only equal GUIDs tie.
    /// </summary>
    public int CompareTo_ForBailiff(ActiveLaw other, StaticString upkeepResourceName)
    {

        if (other == null)
        {
            return -1;
        }

        if (object.ReferenceEquals(other, this))
        {
            return 0;
        }

        // A law without politics gets Int32.MinValue and sorts first, and when only the other
        // lacks politics it gets 1, which also puts the other first; if both lack politics, this
        // check decides.
        if (this.Politics == null)
        {
            Game.LogWarning("[Senate] CompareTo_ForBailiff: Law has no politics. Ignoring it...");
            return Int32.MinValue;
        }
        if (other.Politics == null)
        {
            Game.LogWarning("[Senate] CompareTo_ForBailiff: Law has no politics. Ignoring it...");
            return 1;
        }
        // Support for both laws is read from this senate's table alone, so both senates must
        // belong to the same empire.
        Game.Assert(this.senate.Empire == other.senate.Empire);

        // Both politics are looked up by name in PopulationPoliticsSupport, so a lower support
        // value puts this law first.
        int ret = this.senate.PopulationPoliticsSupport[this.Politics.Name].CompareTo(this.senate.PopulationPoliticsSupport[other.Politics.Name]);

        //// 2nd level : The law, that's stealing more money TO your empire!
        //// Upkeep are negatives values so a good law has an upkeep value closer to zero than a more expensive one.
        if (ret != 0)
        {
            return ret;
        }
        // Builds the property name by appending "Upkeep" to the resource name, so "Money" gives
        // "MoneyUpkeep".
        string moneyUpkeeppropertyName = string.Format("{0}Upkeep", upkeepResourceName);
        // Negated so that the larger value comes first: with upkeeps -2 and -5, -2.CompareTo(-5)
        // is 1, which becomes -1, so the law at -2 comes before the one at -5.
        ret = -this.GetPropertyValue(moneyUpkeeppropertyName).CompareTo(other.GetPropertyValue(moneyUpkeeppropertyName));

        //// everything is the same, so you can take whatever duplicate you want, just choose an order to avoid omitting duplicate,
        if (ret != 0)
        {
            return ret;
        }
        return this.GUID.CompareTo(other.GUID);
    }

    /// <summary>
    /// One method serves both reading and writing: each call passes the current value and stores
    /// whatever the serializer returns, so the attribute order must match in both directions; the
    /// GUID travels as a ulong.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
        this.BeginTurn = serializer.SerializeAttribute<int>("BeginTurn", this.BeginTurn);
        this.PlannedEndTurn = serializer.SerializeAttribute<int>("PlannedEndTurn", this.PlannedEndTurn);
        this.CancelDurationReached = serializer.SerializeAttribute<bool>("CancelDurationReached", this.CancelDurationReached);
        this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
    }

    /// <summary>
    /// Pairs the definition with the LawDefinition database for serialization, then takes the
    /// serializer's Element back; on read, a null result is logged as an error rather than thrown.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        DatabaseElementSerializer<LawDefinition> databaseElementSerializer = new DatabaseElementSerializer<LawDefinition>(this.LawDefinition, Databases.GetDatabase<LawDefinition>(false));
        databaseElementSerializer = serializer.SerializeElement<DatabaseElementSerializer<LawDefinition>>("LawDefinition", databaseElementSerializer);
        this.LawDefinition = databaseElementSerializer.Element;
        if (serializer.Mode == Serializer.SerializationMode.Read && this.LawDefinition == null)
        {
            Game.LogError("A law definition could not be deserialized for ActiveLaw#{0}.", this.GUID);
        }
    }

    /// <summary>
    /// Set by the public constructor or by SerializeAttributes, and used as the last key in both
    /// comparisons.
    /// </summary>
    public GameEntityGUID GUID { get; private set; }

    /// <summary>Gets the law's definition.</summary>
    public LawDefinition LawDefinition { get; protected set; }

    /// <summary>
    /// Forwards to the definition, so it throws once LawDefinition is null, for example after
    /// Dispose.
    /// </summary>
    public PoliticsDefinition Politics
    {
        get
        {
            return this.LawDefinition.Politics;
        }
    }

    /// <summary>
    /// Turn on which Apply ran, or -1 while the law is inactive; IsActive depends only on this
    /// value.
    /// </summary>
    public int BeginTurn { get; private set; }

    /// <summary>
    /// Planned end turn, or -1 when the law is inactive or infinite: BeginTurn 10 with a scaled
    /// duration of 5 gives 15.
    /// </summary>
    public int PlannedEndTurn { get; private set; }

    /// <summary>
    /// A definition duration of zero or less means the law never expires.
    /// </summary>
    public bool IsInfinite
    {
        get { return this.LawDefinition.Duration <= 0; }
    }

    public bool IsForced
    {
        get { return this.LawDefinition.IsForced; }
    }

    public bool NoCancel
    {
        get { return this.LawDefinition.NoCancel; }
    }

    public bool IsActive
    {
        get { return this.BeginTurn >= 0; }
    }

    public bool CancelDurationReached { get; set; }

    public int RemainingTurns { get; set; }

    /// <summary>Gets the cost of the law in money per turn.</summary>
    public float MoneyUpkeep
    {
        get { return this.GetPropertyValue(SimulationProperties.Law.EmpireMoneyUpkeep); }
    }

    public float EmpirePointUpkeep
    {
        get { return this.GetPropertyValue(SimulationProperties.Law.EmpireEmpirePointUpkeep); }
    }

    /// <summary>
    /// After loading, restores the senate link and reattaches the law as a senate child, the same
    /// parenting Apply performs for a new law.
    /// </summary>
    public void OnLoad(Senate senate)
    {
        this.senate = senate;
        senate.AddChild(this);
    }

    public void OnLoadGame(Game game)
    {
    }

    /// <summary>Applies the law to the senate.</summary>
    public void Apply()
    {
        // The current turn comes from the game service; if the game is not a global::Game, the
        // as-cast yields null and reading Turn throws.
        IGameService gameService = Services.GetService<IGameService>();
        this.BeginTurn = (gameService.Game as global::Game).Turn;
        // GetDuration scales the duration by the empire's game speed before it is added, while
        // infinite laws keep -1.
        this.PlannedEndTurn = (this.IsInfinite) ? -1 : this.BeginTurn + this.LawDefinition.GetDuration(this.senate.Empire);
        // The law joins the senate as a child before its descriptors are bound and before its
        // effects run.
        this.senate.AddChild(this);
        // A volatile law skips binding the definition's own descriptors, but its effects below
        // still run.
        if (!this.LawDefinition.IsVolatile)
        {
            this.LawDefinition.BindSimulation(this, false);
        }

        // Effects are applied in array order; a definition with no effects still leaves the law
        // active, with only a warning logged.
        if (this.LawDefinition.LawEffects != null)
        {
            for (int i = 0; i < this.LawDefinition.LawEffects.Length; i++)
            {
                LawEffect lawEffect = this.LawDefinition.LawEffects[i];
                lawEffect.Apply(this.senate, this);
            }
        }
        else
        {
            Diagnostics.LogWarning("Law '{0}' has no effect.", this.LawDefinition.Name);
        }

        this.senate.Empire.Refresh(false);
    }

    /// <summary>
    /// Reverses Apply: the turns go back to -1, the definition's descriptors are removed by type
    /// even for volatile laws, each effect is cancelled, and the law is detached from the senate
    /// before the empire is refreshed.
    /// </summary>
    public void Cancel(bool fromUserInteraction = false)
    {
        this.BeginTurn = -1;
        this.PlannedEndTurn = -1;
        this.LawDefinition.UnbindSimulation(this);
        if (this.LawDefinition.LawEffects != null)
        {
            for (int i = 0; i < this.LawDefinition.LawEffects.Length; i++)
            {
                LawEffect lawEffect = this.LawDefinition.LawEffects[i];
                lawEffect.Cancel(this.senate, this);
            }
        }
        else
        {
            Diagnostics.LogWarning("Law '{0}' has no effect.", this.LawDefinition.Name);
        }

        this.senate.RemoveChild(this);
        this.senate.Empire.Refresh(false);
    }

    public override string ToString()
    {
        return this.LawDefinition.Name;
    }


    /// <summary>
    /// The base disposed flag stops a second pass; an explicit dispose drops the definition, after
    /// which members that read LawDefinition throw.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            this.LawDefinition = null;
        }
    }

    private void BuildSimulationObject()
    {
        // Adds the 'ClassLaw' descriptor to the wrapper.
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor descriptor = database.GetValue(SimulationClass);
        // When the database has no ClassLaw descriptor, nothing is added and the wrapper keeps no
        // class descriptor.
        if (descriptor != null)
        {
            this.AddDescriptor(descriptor, false);
        }
    }
}
