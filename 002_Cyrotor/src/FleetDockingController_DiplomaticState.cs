/*
 * Lays out fleet docking slots around a dock according to how each slot's empire stands
 * diplomatically toward the active player's empire. Ignite records the active empire and
 * subscribes to active-player changes. Each such change updates that empire and redoes the layout.
 * RefreshFleetPositions first lets the base refresh, then gives every slot a group and sorts the
 * active slots. It then hands out yaw angles from two running counters: player and allied slots
 * start at FirstAlliedSlotAngle and step down, and enemy slots start at FirstEnemySlotAngle and
 * step up. Automated fleet slots then follow their empire's regular slot or take the next free
 * angle, and every slot that moves is reported to the visible docking slot repository service.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;

using UnityEngine;
using Object = UnityEngine.Object;

public class FleetDockingController_DiplomaticState : FleetDockingController
{
    /// <summary>
    /// Read from the runtime registry under this path; the second argument is the value used when
    /// the key is absent, here 12.
    /// </summary>
    public static readonly int MaxDockingSlots = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("View/Galaxy/FleetDockingController_DiplomaticState/MaxDockingSlots", 12);
    /// <summary>
    /// Assigned in the static constructor. The value is multiplied by the slot's forward vector, so
    /// the default of -4 puts a slot 4 units back from the heading its angle gives it.
    /// </summary>
    public static readonly float SlotForwardDelta;
    /// <summary>
    /// Used in place of SlotForwardDelta only for an automated slot whose empire's regular slot is
    /// active. With defaults it sits 6 units out instead of 4, behind that regular slot.
    /// </summary>
    public static readonly float AutomatedFleetSlotForwardDelta;
    /// <summary>
    /// Yaw in degrees of the first player or allied slot; each later one is AngleBetweenSlots
    /// lower. With defaults that gives 120, 100, 80 and so on.
    /// </summary>
    public static readonly float FirstAlliedSlotAngle = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("View/Galaxy/FleetDockingController_DiplomaticState/FirstAlliedSlotAngle", 120f);
    private static readonly float AngleBetweenSlots = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("View/Galaxy/FleetDockingController_DiplomaticState/AngleBetweenSlots", 20f);
    /// <summary>
    /// Yaw of the first enemy slot; each later one is AngleBetweenSlots higher. With defaults that
    /// gives -120, -100, -80 and so on, mirroring the allied side.
    /// </summary>
    private static readonly float FirstEnemySlotAngle = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("View/Galaxy/FleetDockingController_DiplomaticState/FirstEnemySlotAngle", -120f);
    /// <summary>
    /// Set in Ignite. Release unsubscribes through it only while its target is still alive, and
    /// then nulls it, so a second Release skips the unsubscribe.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    /// <summary>
    /// Compared by reference with each slot's empire to pick the Player group, and used as the
    /// other side when diplomatic relations are looked up.
    /// </summary>
    private Empire ActiveEmpire
    {
        get; set;
    }

    static FleetDockingController_DiplomaticState()
    {
        Registry registry = Cyrotor.Unity.Runtime.Runtime.Registry;
        SlotForwardDelta = registry.GetValue<float>("View/Galaxy/FleetDockingController_DiplomaticState/SlotForwardDelta", -4f);
        AutomatedFleetSlotForwardDelta = registry.GetValue<float>("View/Galaxy/FleetDockingController_DiplomaticState/AutomatedFleetSlotForwardDelta", -6f);
    }

    /// <summary>
    /// The cast expects the active player controller's empire to be an Empire; any other type makes
    /// the cast throw. The empire is stored before control passes to base.Ignite.
    /// </summary>
    public override IEnumerator Ignite(IDock<Fleet> dock)
    {
        playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(playerControllerRepository.IsAlive);
        playerControllerRepository.Target.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        ActiveEmpire = (Empire)playerControllerRepository.Target.ActivePlayerController.Empire;

        yield return base.Ignite(dock);
    }

    /// <summary>
    /// Clears the empire and detaches the change handler before the base release runs.
    /// </summary>
    public override void Release()
    {
        ActiveEmpire = null;

        if (playerControllerRepository != null && playerControllerRepository.IsAlive)
        {
            playerControllerRepository.Target.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
            playerControllerRepository = null;
        }

        base.Release();
    }

    /// <summary>
    /// Groups must be assigned before the sort, because the group is the first sort key.
    /// </summary>
    protected override void RefreshFleetPositions()
    {
        base.RefreshFleetPositions();

        this.RefreshDockingSlotDiplomaticGroups();

        // sort docking slot by group
        this.activeDockingSlots.Sort((a, b) =>
        {
            // Orders by the enum order of FleetDockingDiplomaticGroup, then by empire index.
            // Because of this, slots get the same angles on every refresh whatever order the list
            // held.
            int compare = a.DiplomaticGroup.CompareTo(b.DiplomaticGroup);
            if (compare != 0)
                return compare;

            return a.Empire.Index.CompareTo(b.Empire.Index);
        });

        // Both counters are shared by the two loops below. An automated slot with no regular slot
        // therefore continues from where the active slots stopped. Example with defaults: two
        // allied slots and one enemy slot take 120, 100 and -120, which leaves 80 and -100 as the
        // next free angles.
        float nextAlliedAvailableSlotAngle = FleetDockingController_DiplomaticState.FirstAlliedSlotAngle;
        float nextEnemyAvailableSlotAngle = FleetDockingController_DiplomaticState.FirstEnemySlotAngle;
        for (int index = 0; index < this.activeDockingSlots.Count; index++)
        {
            RefreshDockingSlotPosition(this.activeDockingSlots[index], ref nextAlliedAvailableSlotAngle, ref nextEnemyAvailableSlotAngle);
        }

        // handling automated fleet
        foreach (var automatedDockingSlot in this.automatedDockingSlots)
            RefreshAutomatedDockingSlotPosition(automatedDockingSlot, ref nextAlliedAvailableSlotAngle, ref nextEnemyAvailableSlotAngle);
    }

    /// <summary>
    /// Only the DiplomaticGroup of each slot in DockingSlots is set here; positions are left to the
    /// callers.
    /// </summary>
    private void RefreshDockingSlotDiplomaticGroups()
    {
        // update the index
        foreach (DockingSlotCursorTarget dockingSlot in this.DockingSlots)
        {
            // The active player's own slots share the allied side of the layout.
            if (dockingSlot.Empire == this.ActiveEmpire)
            {
                dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Player;
            }
            else
            {
                // The relation is read from the slot empire's side toward the active empire. An
                // empire without a foreign affairs agency is treated as an enemy.
                DepartmentOfForeignAffairs slotEmpireForeignAffairs = dockingSlot.Empire.GetAgency<DepartmentOfForeignAffairs>();
                if (slotEmpireForeignAffairs == null)
                {
                    dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Enemy;
                }
                else
                {
                    DiplomaticRelation diplomaticRelation = slotEmpireForeignAffairs.GetDiplomaticRelation(this.ActiveEmpire);
                    // Alliance, Team, Peace and Truce map to Allied; ColdWar, HotWar, War and
                    // Unknown map to Enemy. A state name not listed here leaves the slot's
                    // previous group unchanged.
                    if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Alliance)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Allied;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Team)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Allied;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Peace)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Allied;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Truce)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Allied;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.ColdWar)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Enemy;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.HotWar)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Enemy;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.War)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Enemy;
                    }
                    else if (diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.Unknown)
                    {
                        dockingSlot.DiplomaticGroup = FleetDockingDiplomaticGroup.Enemy;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes the next angle from the counter matching the slot's group and advances that counter by
    /// AngleBetweenSlots. A group outside the cases keeps angle 0 and consumes nothing.
    /// </summary>
    private void RefreshDockingSlotPosition(DockingSlotCursorTarget dockingSlot, ref float nextAlliedAvailableSlotAngle, ref float nextEnemyAvailableSlotAngle)
    {
        float angleFromEmpire = 0f;
        switch (dockingSlot.DiplomaticGroup)
        {
            case (FleetDockingDiplomaticGroup.Player):
            case (FleetDockingDiplomaticGroup.Allied):
                {
                    angleFromEmpire = nextAlliedAvailableSlotAngle;
                    nextAlliedAvailableSlotAngle -= FleetDockingController_DiplomaticState.AngleBetweenSlots;

                    break;
                }


            case (FleetDockingDiplomaticGroup.Enemy):
                {
                    angleFromEmpire = nextEnemyAvailableSlotAngle;
                    nextEnemyAvailableSlotAngle += FleetDockingController_DiplomaticState.AngleBetweenSlots;

                    break;
                }
        }

        GameObject gameObject = dockingSlot.gameObject;
        // The rotation is set in world angles first, so the forward vector used on the next line
        // already points along the new heading. Example: angle 120 with delta -4 places the slot 4
        // units opposite its 120-degree heading.
        gameObject.transform.eulerAngles = new Vector3(0f, angleFromEmpire, 0f);
        gameObject.transform.localPosition = gameObject.transform.forward * FleetDockingController_DiplomaticState.SlotForwardDelta;

        // update the nave position by notifying the IVisibleDockingSlotRepositoryService
        IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
        View.AssertNotNull(visibleDockingSlotRepositoryService);
        visibleDockingSlotRepositoryService.NotifyPositionChanged(dockingSlot);

        // If the slot's empire has a hangar at this slot's node, that hangar's galaxy view is
        // placed at the same angle. GetGalaxyEntity returns null when no view is registered, and
        // the as-cast yields null for a view that is not a GalaxyHangar; either null skips the
        // placement.
        DepartmentOfDefense slotEmpireDefense = dockingSlot.Empire.GetAgency<DepartmentOfDefense>();
        if (slotEmpireDefense != null)
        {
            Hangar hangar = slotEmpireDefense.GetHangar(dockingSlot.GameNode.NodePosition);
            if (hangar != null)
            {
                var alienHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
                if (alienHangar != null)
                {
                    alienHangar.Place(this.gameObject, angleFromEmpire);
                }
            }
        }
    }

    /// <summary>
    /// Positions the slot of an automated fleet and, like the method above, reports it to the
    /// visible docking slot repository service.
    /// </summary>
    private void RefreshAutomatedDockingSlotPosition(DockingSlotCursorTarget automatedDockingSlot, ref float nextAlliedAvailableSlotAngle, ref float nextEnemyAvailableSlotAngle)
    {
        float angleFromEmpire = 0f;
        float slotForwardDelta = 0f;

        var playerDockingSlot = this.GetDockingSlotByEmpire(automatedDockingSlot.Empire, false, false);
        if (playerDockingSlot != null)
        {
            // Reuses the world yaw of the empire's regular slot, so both point the same way. The
            // angle may read back in the 0 to 360 range, for example 240 instead of -120, which is
            // the same rotation.
            angleFromEmpire = playerDockingSlot.transform.eulerAngles.y;
            // If the regular slot is visible, the automated one is pushed farther out; if it is
            // hidden, the automated one takes the regular distance.
            if (playerDockingSlot.gameObject.activeInHierarchy)
                slotForwardDelta = FleetDockingController_DiplomaticState.AutomatedFleetSlotForwardDelta;
            else
                slotForwardDelta = FleetDockingController_DiplomaticState.SlotForwardDelta;
        }
        else
        {
            // With no regular slot for the empire, this takes a fresh angle exactly as
            // RefreshDockingSlotPosition does and advances the shared counter.
            switch (automatedDockingSlot.DiplomaticGroup)
            {
                case (FleetDockingDiplomaticGroup.Player):
                case (FleetDockingDiplomaticGroup.Allied):
                    {
                        angleFromEmpire = nextAlliedAvailableSlotAngle;
                        nextAlliedAvailableSlotAngle -= FleetDockingController_DiplomaticState.AngleBetweenSlots;

                        break;
                    }


                case (FleetDockingDiplomaticGroup.Enemy):
                    {
                        angleFromEmpire = nextEnemyAvailableSlotAngle;
                        nextEnemyAvailableSlotAngle += FleetDockingController_DiplomaticState.AngleBetweenSlots;

                        break;
                    }
            }
            slotForwardDelta = FleetDockingController_DiplomaticState.SlotForwardDelta;

        }
        automatedDockingSlot.transform.eulerAngles = new Vector3(0f, angleFromEmpire, 0f);
        automatedDockingSlot.transform.localPosition = automatedDockingSlot.transform.forward * slotForwardDelta;

        // update the nave position by notifying the IVisibleDockingSlotRepositoryService
        IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
        Gui.AssertNotNull(visibleDockingSlotRepositoryService);
        visibleDockingSlotRepositoryService.NotifyPositionChanged(automatedDockingSlot);
    }
    /// <summary>
    /// Switching the active player changes which slots count as Player, Allied or Enemy, so the
    /// whole layout is recomputed at once.
    /// </summary>
    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.ActiveEmpire = (Empire)e.ActivePlayerController.Empire;

        RefreshFleetPositions();
    }
}
