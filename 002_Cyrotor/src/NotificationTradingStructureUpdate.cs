/*
 * Base class for notifications about a trading-company structure. Bind takes the
 * TradingCompanyStructure from an EventTradingStructureUpdate, and subclasses build their texts
 * from Structure and StructureNode. The structure itself is serialized as an element. Its node
 * position is turned into a game node or a 3D galaxy position through a positioning service that
 * is fetched lazily through a weak reference.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationTradingStructureUpdate : GuiNotification
{
    #region Fields

    /// <summary>
    /// Held weakly so the notification does not keep the service alive; PositioningService looks it
    /// up again whenever the target is gone.
    /// </summary>
    private Cyrotor.WeakReference<IPositioningService> positioningService;

    #endregion

    public NotificationTradingStructureUpdate()
    {
    }

    public override bool HasLocation
    {
        get
        {
            return true;
        }
    }

    public TradingCompanyStructure Structure { get; private set; }

    public GameNode StructureNode
    {
        get
        {
            // Looked up on every read from the structure's node position, so Structure must be
            // bound or deserialized first.
            return this.PositioningService.GetGameNode(this.Structure.NodePosition);
        }
    }

    protected IPositioningService PositioningService
    {
        get
        {
            // Covers both the first access and a reference whose target has been collected. The
            // assertions that follow require the fresh lookup to succeed.
            if (this.positioningService == null
                || this.positioningService.Target == null)
            {
                this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
            }

            Game.AssertNotNull(this.positioningService);
            Game.AssertNotNull(this.positioningService.Target);

            return this.positioningService.Target;
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventTradingStructureUpdate structureEvent = gameEvent as EventTradingStructureUpdate;
        Game.AssertNotNull(structureEvent);
        // Subclasses' Bind methods call this first, so Structure is already set when they read it.
        this.Structure = structureEvent.Structure;
        Game.AssertNotNull(this.Structure);

        return true;
    }

    public override void Unbind()
    {
        // Drops the structure reference before the base class unbinds.
        this.Structure = null;
        base.Unbind();
    }

    public override void ShowLocation()
    {
        Game.AssertNotNull(this.Structure);

        // Centres the galaxy overview on the structure's 3D position rather than on a game node.
        GalaxyPosition galaxyPosition = this.PositioningService.Get3DPosition(this.Structure.NodePosition);
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(galaxyPosition);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Structure = serializer.SerializeElement<TradingCompanyStructure>("Structure", this.Structure);
    }
}
