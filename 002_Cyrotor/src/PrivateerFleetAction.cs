/*
 * Makes a fleet appear under a pirate empire while the action runs, and restores its own look when
 * the action ends. Load marks the fleet's visibility dirty and sets its displayed empire to the
 * first pirate empire the game lists. Release clears that displayed empire again. CanBeStopped
 * tells callers whether the fleet may drop the disguise. The client initialize and finalize hooks
 * refresh the owning empire, the fleet visuals and the node's docked-fleet list.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

#endregion

public class PrivateerFleetAction : FleetAction
{
    #region Constructors and Finalizers
    public PrivateerFleetAction(ulong entityActionID, PrivateerFleetActionDefinition definition, Fleet initiator) :
        base(entityActionID, definition, initiator, null)
    {
    }

    protected PrivateerFleetAction()
    {
    }
    #endregion

    #region IEntityAction Members
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        Game.AssertNotNull(this.Fleet);

        this.Fleet.VisibilityDirty = true;

        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);

        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);

        // Only the first pirate empire is used, because the loop breaks after one pass. When there
        // are no pirate empires, the displayed empire is left as it was.
        foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
        {
            this.Fleet.DisplayedEmpire = pirateEmpire;
            this.Fleet.OnEmpireChanged();
            break;
        }

        return true;
    }

    public override void Release()
    {
        if (this.Fleet != null)
        {
            this.Fleet.VisibilityDirty = true;
            this.Fleet.DisplayedEmpire = null;
            // A destroyed fleet gets no empire-changed notification, but its displayed empire is
            // still cleared and its visibility still marked dirty.
            if (!this.Fleet.Destroyed)
            {
                this.Fleet.OnEmpireChanged();
            }
        }

        base.Release();
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, so failureInfos gets at most one
    /// entry per call. The order is: not in orbit, then not in an orbit the fleet's empire owns,
    /// then busy in an encounter or a ground battle.
    /// </summary>
    public bool CanBeStopped(List<FailureInfo> failureInfos)
    {
        if (!this.Fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        if (this.Fleet.InfluenceState != Fleet.InfluenceStates.Owner)
        {
            FailureInfo.Add(FailureFlags.FleetNotInFriendlyOrbit, failureInfos);
            return false;
        }

        if (this.Fleet.IsInEncounter || this.Fleet.IsInGroundBattle)
        {
            FailureInfo.Add(FailureFlags.FleetIsBusy, failureInfos);
            return false;
        }

        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        this.Fleet.Empire.Refresh(false);
        GameNode gameNode;

        this.Fleet.OnVisualChanged();
        gameNode = this.Fleet.GetGameNode();

        if (gameNode != null)
        {
            gameNode.NotifyDockedFleetsModified();
        }
    }

    protected override void ClientFinalize()
    {
        // The fleet is read into a local before base.ClientFinalize runs, and every later step
        // uses that local rather than this.Fleet.
        Fleet fleet = this.Fleet;
        base.ClientFinalize();

        if (fleet.Empire != null)
        {
            fleet.Empire.Refresh(false);
        }

        fleet.OnVisualChanged();
        GameNode gameNode = fleet.GetGameNode();
        if (gameNode != null)
        {
            gameNode.NotifyDockedFleetsModified();
        }
    }
    #endregion
}
