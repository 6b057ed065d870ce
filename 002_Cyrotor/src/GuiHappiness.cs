/*
 * Wraps one provider that is both a SimulationObjectWrapper and an IHappinessProvider, so
 * happiness can be shown in the GUI. Title, description, tooltip class and effects all follow the
 * provider's current happiness tag and status, so they change when the status changes. Instances
 * come only from Create, which binds the provider and subscribes to its status-change event. Each
 * status change is forwarded to this object's own OnHappinessStatusChanged, with this wrapper as
 * the sender.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class GuiHappiness : GuiWrapper, IHappinessProvider, IDescriptorEffectProvider, ISimulationObjectPropertyProvider, IGameEntity, ISimulationObjectProvider
{
    #region Static Fields

    protected static readonly StaticString ReadOnlyDefaultClass = "ClassHappiness";

    #endregion

    #region Fields

    private SimulationObjectWrapper simulationObjectWrapper;

    private IHappinessProvider happinessProvider;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Private, so Create is the only way to build an instance with a bound provider.
    /// </summary>
    private GuiHappiness(string name)
        : base(name)
    {
    }

    #endregion

    #region Public Events

    public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

    #endregion

    #region Public Properties

    public override string Title
    {
        // Title, Description and TooltipClass all use the provider's current HappinessTag, so they
        // change when the happiness status changes.
        get { return Gui.GetTitle(this.happinessProvider.HappinessTag); }
    }

    public override string Description
    {
        get { return Gui.GetDescription(this.happinessProvider.HappinessTag); }
    }

    #endregion

    #region Explicit Interface Properties

    public string HappinessTag
    {
        get { return this.happinessProvider.HappinessTag; }
    }

    public override string TooltipClass
    {
        get { return this.HappinessTag; }
    }

    public StaticString PropertyName
    {
        get { return SimulationProperties.Empire.Happiness; }
    }

    public StaticString DefaultClass
    {
        get { return GuiHappiness.ReadOnlyDefaultClass; }
    }

    public SimulationObject SimulationObject
    {
        get { return this.simulationObjectWrapper.SimulationObject; }
    }

    public HappinessStatusSetDefinition CurrentHappinessStatusSet
    {
        get { return this.happinessProvider.CurrentHappinessStatusSet; }
    }

    public HappinessStatusDefinition CurrentHappinessStatus
    {
        get { return this.happinessProvider.CurrentHappinessStatus; }
    }

    public float HappinessValue
    {
        get { return this.happinessProvider.HappinessValue; }
    }

    public GameEntityGUID GUID
    {
        get { return this.happinessProvider.GUID; }
    }

    /// <summary>
    /// The generic constraint guarantees that the provider works as both a simulation object
    /// wrapper and a happiness provider, so one object can fill both fields in BindProvider.
    /// </summary>
    public static GuiHappiness Create<T>(T provider) where T : SimulationObjectWrapper, IHappinessProvider
    {
        GuiHappiness guiHappiness = new GuiHappiness((string)provider.Name);
        guiHappiness.BindProvider(provider);
        return guiHappiness;
    }

    #endregion

    #region Public Methods and Operators

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Effects come from the provider's current status definition, not from a fixed set.
        return this.happinessProvider.CurrentHappinessStatus.GetDescriptors();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Stores the same provider under both roles and subscribes to its status-change event. The
    /// handler is attached only when the provider is not null.
    /// </summary>
    private void BindProvider<T>(T provider) where T : SimulationObjectWrapper, IHappinessProvider
    {
        this.simulationObjectWrapper = provider;
        this.happinessProvider = provider;
        if (this.happinessProvider != null)
        {
            this.happinessProvider.OnHappinessStatusChanged += this.IHappinessProvider_OnHappinessStatusChanged;
        }
    }

    /// <summary>
    /// Detaches the handler before clearing the references, so the provider no longer calls into
    /// this wrapper.
    /// </summary>
    private void UnbindProvider()
    {
        if (this.happinessProvider != null)
        {
            this.happinessProvider.OnHappinessStatusChanged -= this.IHappinessProvider_OnHappinessStatusChanged;
        }

        this.simulationObjectWrapper = null;
        this.happinessProvider = null;
    }

    #endregion

    #region Event Handling Methods

    private void IHappinessProvider_OnHappinessStatusChanged(object sender, HappinessStatusChangedEventArgs e)
    {
        // Re-raises the event only when something is subscribed, replacing the original sender
        // with this wrapper.
        if (this.OnHappinessStatusChanged != null)
        {
            this.OnHappinessStatusChanged(this, e);
        }
    }

    #endregion
}
