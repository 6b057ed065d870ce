/*
 * Keeps one notification for a trading blockade at a game node, tied to an empire by index. Bind
 * records the empire index from the EventTradingBlockade. Load turns that index into the Empire
 * and subscribes to the event service, and Unload unsubscribes, so Load has to run before any
 * route query. Route data is not stored: each route property asks the empire's
 * DepartmentOfCommerce for the routes through the node and keeps only those with blockade info for
 * this node. When one of those blockades involves a headquarter or subsidiary, the title,
 * description and image use keys ending in the structure suffix. A matching blockade-ended event
 * dismisses the notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationTradingBlockade : NotificationOnGameNode, IStackableNotification
{
    /// <summary>
    /// Appended to the title and description keys and to the large icon name when IsStructure is
    /// true; for example, a title key K becomes KHqSubsidiary.
    /// </summary>
    private static readonly string HQSubsidiarySuffix = "HqSubsidiary";

    /// <summary>
    /// Only this index is serialized, and Load rebuilds Empire from it, so the index must stay
    /// valid for game.Empires after a reload.
    /// </summary>
    private int empireIndex;
    private IEventService eventService;

    /// <summary>
    /// RouteBlockadeDictionary reuses this one instance on every read, clearing and refilling it
    /// each time, so a caller that keeps an earlier result sees it change.
    /// </summary>
    private Dictionary<TradingRoute, TradingRouteBlockadedNodeInfo> cacheDictionary = new Dictionary<TradingRoute, TradingRouteBlockadedNodeInfo>();

    public NotificationTradingBlockade()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<TradingBlockadeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool HasLocation
    {
        get
        {
            return true;
        }
    }

    public Empire Empire { get; private set; }

    public Dictionary<TradingRoute, TradingRouteBlockadedNodeInfo> RouteBlockadeDictionary
    {
        get
        {
            this.cacheDictionary.Clear();
            foreach (TradingRoute currentRoute in Routes)
            {
                // Routes that pass through the node but have no blockade info for it are left out,
                // so the dictionary holds only blockaded routes.
                TradingRouteBlockadedNodeInfo blockadeInfo = currentRoute.FindBlockadeInfo(this.GameNode.NodePosition);
                if (blockadeInfo == null)
                {
                    continue;
                }

                this.cacheDictionary.Add(currentRoute, blockadeInfo);
            }

            return this.cacheDictionary;
        }
    }

    /// <summary>
    /// Counts the same routes that RouteBlockadeDictionary would hold, without touching the cache.
    /// For example, three routes through the node of which one has blockade info give 1.
    /// </summary>
    public int RouteCount
    {
        get
        {
            int count = 0;

            foreach (TradingRoute currentRoute in Routes)
            {
                TradingRouteBlockadedNodeInfo blockadeInfo = currentRoute.FindBlockadeInfo(this.GameNode.NodePosition);
                if (blockadeInfo == null)
                {
                    continue;
                }

                count++;
            }

            return count;
        }
    }

    /// <summary>
    /// True as soon as one blockaded route's info at this node marks a headquarter or subsidiary.
    /// False when no route qualifies, including when no route passes through the node.
    /// </summary>
    public bool IsStructure
    {
        get
        {
            foreach (TradingRoute currentRoute in Routes)
            {
                TradingRouteBlockadedNodeInfo blockadeInfo = currentRoute.FindBlockadeInfo(this.GameNode.NodePosition);

                if (blockadeInfo != null
                    && (blockadeInfo.IsHeadquarter || blockadeInfo.IsSubsidiary))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public IEnumerable<TradingRoute> Routes
    {
        get
        {
            // Recomputed on every read, so consumers always see the current routes. Empire is only
            // set by Load, so this needs Load to have run first.
            Game.AssertNotNull(this.Empire);

            DepartmentOfCommerce departmentOfCommerce = this.Empire.GetAgency<DepartmentOfCommerce>();
            Game.AssertNotNull(departmentOfCommerce);
            return departmentOfCommerce.GetTradingRoutesPassingThroughNode(this.GameNode.NodePosition, false);
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventTradingBlockade tradingBlockade = gameEvent as EventTradingBlockade;
        Game.AssertNotNull(tradingBlockade);
        // Stores the index rather than the Empire so the value can be serialized; Load resolves
        // the Empire itself.
        this.empireIndex = tradingBlockade.Empire.Index;
        return true;
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        this.Empire = game.Empires[this.empireIndex];
        this.eventService = Services.GetService<IEventService>();
        Gui.AssertNotNull(this.eventService);
        // This subscription lets EventService_EventRaised dismiss the notification when the
        // blockade ends, until Unload removes it.
        this.eventService.EventRaised += this.EventService_EventRaised;

        return true;
    }

    public override void Unload()
    {
        base.Unload();

        // The check covers a Load that never subscribed and a second call to Unload. Nulling the
        // field means the handler is removed only once.
        if (this.eventService != null)
        {
            this.eventService.EventRaised -= this.EventService_EventRaised;
            this.eventService = null;
        }
    }

    public override string GetTitle()
    {
        Gui.AssertNotNull(this.GuiElement);
        string title = this.GuiElement.Title;

        if (this.IsStructure)
        {
            title += HQSubsidiarySuffix;
        }

        // The node's localized name fills the placeholder in either title key.
        return Gui.Localize(title, this.GameNode.LocalizedName);
    }

    public override string GetDescription()
    {
        Gui.AssertNotNull(this.GuiElement);
        string description = this.GuiElement.Description;
        if (this.IsStructure)
        {
            description += HQSubsidiarySuffix;
        }

        // The summed lost income of every blockaded route through the node fills the description's
        // placeholder.
        return Gui.Localize(description, this.BuildFullLoss().ToColorizedString());
    }

    public override Texture2D GetImage()
    {
        if (this.IsStructure)
        {
            // Looks for a structure variant of the large icon. If no such texture is found, the
            // base image is returned instead.
            Texture2D image = AgeManager.Instance.FindDynamicTexture(this.guiElement.Icons[Gui.ImageSize.Large] + HQSubsidiarySuffix, false, false);

            if (null != image)
            {
                return image;
            }
        }

        return base.GetImage();
    }

    /// <summary>
    /// Decides stacking: an event is related only when it is an EventTradingBlockade at the same
    /// game node. The empire is not compared here.
    /// </summary>
    public bool IsRelated(GameEvent gameEvent)
    {
        Game.AssertNotNull(this.GameNode);

        EventTradingBlockade eventTradingBlockade = gameEvent as EventTradingBlockade;
        if (eventTradingBlockade != null)
        {
            return eventTradingBlockade.GameNode == this.GameNode;
        }
        
        return false;
    }

    public void Clear()
    {
        
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Round-trips the empire index. Empire and the event subscription are restored by Load,
        // not by deserialization.
        this.empireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.empireIndex);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The route blockade data is not read back; it is rebuilt from the live routes whenever it
        // is queried.
        serializer.Skip("RouteBlockadeDictionary");
    }

    /// <summary>
    /// Adds each blockaded route's LostIncome into a single ResourceIncome. With no blockaded
    /// routes, the freshly constructed ResourceIncome is returned as it is.
    /// </summary>
    private ResourceIncome BuildFullLoss()
    {
        ResourceIncome totalLostIncome = new ResourceIncome();

        foreach (TradingRoute currentRoute in this.Routes)
        {
            TradingRouteBlockadedNodeInfo blockadeInfo = currentRoute.FindBlockadeInfo(this.GameNode.NodePosition);
            if (blockadeInfo == null)
            {
                continue;
            }

            totalLostIncome.Add(blockadeInfo.LostIncome);
        }

        return totalLostIncome;
    }

    # region Event service events

    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        EventTradingBlockadeEnded tradingBlockadeEnded = e.RaisedEvent as EventTradingBlockadeEnded;

        if (tradingBlockadeEnded == null)
        {
            return;
        }

        // Both the empire and the node must match, so a blockade ending elsewhere or for another
        // empire leaves this notification open.
        if (tradingBlockadeEnded.Empire.Index == this.empireIndex
            && tradingBlockadeEnded.GameNode == this.GameNode)
        {
            this.Dismiss();
        }
    }

    #endregion
}
