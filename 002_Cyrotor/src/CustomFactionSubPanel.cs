/*
 * Base for the custom faction sub-panels, with a fixed lifecycle: Load attaches the client and
 * Unload detaches it, Bind attaches a faction and Unbind releases it.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


public abstract class CustomFactionSubPanel : GuiBehaviour
{
    protected ICustomFactionCreator Client { get; private set; }
    protected Faction InitialFaction { get; private set; }
    protected bool CreationMode { get; private set; }

    public void Load(ICustomFactionCreator client)
    {
        this.Client = client;
        this.OnLoad();
    }

    /// <summary>
    /// OnUnload runs while Client is still set, so handlers can be removed.
    /// </summary>
    public void Unload()
    {
        this.OnUnload();
        this.Client = null;
    }

    /// <summary>
    /// ResetFaction runs after OnBind, so subclasses fill their lists before selecting from them.
    /// </summary>
    public void Bind(Faction initialFaction, bool creationMode)
    {
        this.InitialFaction = initialFaction;
        this.CreationMode = creationMode;
        this.OnBind();
        this.ResetFaction();
    }

    public void Unbind()
    {
        this.OnUnbind();
        this.InitialFaction = null;
    }

    public abstract void ResetFaction();
    protected abstract void OnLoad();
    protected abstract void OnUnload();
    protected abstract void OnBind();
    protected abstract void OnUnbind();
}
