/*
 * Arranges the fleets docked at a galaxy node into rotating docking slots, one per empire, plus
 * separate slots for automated fleets and one slot for an attached mothership. Ignite builds the
 * slot lists and subscribes to the dock and its fleets, and Release undoes all of it. Docking,
 * undocking, empire changes and mothership attach or detach all funnel into RefreshFleetPositions.
 * That method refills every slot, lays the slots out on a ring and reapplies their visibility.
 * Collection changes on the dock also move the cursor selection between arriving or leaving
 * fleets, docking slots and the empire's hangar.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;


public class FleetDockingController : DockingController<Fleet, GalaxyFleet>, IFleetDockingController, IDockingController<Fleet, GalaxyFleet>
{
		/// <summary>
		/// Ignite creates the slot lists and service references before anything can reach
		/// RefreshFleetPositions, which walks both lists without null checks. It then hooks fleets
		/// that were docked before this controller started, and only after that hands over to the
		/// base Ignite.
		/// </summary>
		public override IEnumerator Ignite (IDock<Fleet> dock)
		{
			this.activeDockingSlots = new List<DockingSlotCursorTarget> ();
			this.automatedDockingSlots = new List<DockingSlotCursorTarget> ();
			this.playerControllerRepositoryService = Services.GetServiceWeakRef<IPlayerControllerRepositoryService> ();
			this.cursorService = Services.GetServiceWeakRef<ICursorService> ();
			dock.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler (this.Dock_OnDockedEntitiesCollectionChanged);
			for (int i = 0; i < dock.DockedEntities.Count; i++)
			{
				Fleet fleet = dock.DockedEntities [i];
				if (fleet != null)
				{
					fleet.VisualChanged += new EventHandler (this.Fleet_VisualChanged);
					fleet.CompositionChanged += new EventHandler (this.Fleet_CompositionChanged);
				}
			}
			yield return base.Ignite (dock);
		}

		public override void Release ()
		{
			// Ordinary docked galaxy fleets are unhooked first, while dockedGalaxyEntities is read
			// before base.Release runs.
			for (int l = 0; l < this.dockedGalaxyEntities.Count; l++)
			{
				this.UnsubscribeFromGalaxyFleet (this.dockedGalaxyEntities [l]);
			}
			base.Release ();
			if (this.Dock != null)
			{
				for (int i = 0; i < this.Dock.DockedEntities.Count; i++)
				{
					Fleet fleet = this.Dock.DockedEntities [i];
					if (fleet != null)
					{
						fleet.VisualChanged -= new EventHandler (this.Fleet_VisualChanged);
						fleet.CompositionChanged -= new EventHandler (this.Fleet_CompositionChanged);
					}
				}
				this.Dock.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler (this.Dock_OnDockedEntitiesCollectionChanged);
			}
			// Each slot is released before its game object is destroyed, and then the list is
			// cleared so that DockingSlots no longer yields destroyed objects.
			if (this.activeDockingSlots != null)
			{
				for (int j = 0; j < this.activeDockingSlots.Count; j++)
				{
					this.activeDockingSlots [j].Release ();
					UnityEngine.Object.Destroy (this.activeDockingSlots [j].gameObject);
				}
				this.activeDockingSlots.Clear ();
			}
			if (this.mothershipDockingSlot != null)
			{
				this.mothershipDockingSlot.Release ();
				UnityEngine.Object.Destroy (this.mothershipDockingSlot.gameObject);
				this.mothershipDockingSlot = null;
			}
			if (this.automatedDockingSlots != null)
			{
				for (int k = 0; k < this.automatedDockingSlots.Count; k++)
				{
					this.automatedDockingSlots [k].Release ();
					UnityEngine.Object.Destroy (this.automatedDockingSlots [k].gameObject);
				}
				this.automatedDockingSlots.Clear ();
			}
			// An attached mothership was taken out through base.UndockGalaxyEntity, which skips
			// this class's unsubscribe step, so its visibility and empire handlers are still
			// attached and must be removed here.
			if (this.MothershipGalaxyFleet != null)
			{
				this.UnsubscribeFromGalaxyFleet (this.MothershipGalaxyFleet);
			}
			this.MothershipGalaxyFleet = null;
			this.FollowedGalaxyFleet = null;
			this.playerControllerRepositoryService = null;
			// Only the weak reference's target is cleared, so the cursorService field stays
			// non-null. playerControllerRepositoryService, by contrast, is nulled, and after that
			// the assertion at the top of RefreshFleetPositions fails.
			this.cursorService.Target = null;
		}

		public override void DockGalaxyEntity (GalaxyFleet entity)
		{
			// The base registers the entity first, so the RefreshFleetPositions call at the end
			// already sees it in dockedGalaxyEntities.
			base.DockGalaxyEntity (entity);
			entity.OnDockToController ();
			entity.OnVisibilityChanged += new EventHandler (this.GalaxyFleet_OnVisibilityChanged);
			entity.Fleet.EmpireChanged += new EventHandler<EventArgs> (this.Fleet_EmpireChanged);
			this.RefreshFleetPositions ();
		}

		public override void UndockGalaxyEntity (GalaxyFleet entity)
		{
            base.UndockGalaxyEntity(entity);
            // Undocking the mothership through this override also detaches it, which leaves
            // RefreshMothershipDockingSlot with nothing to show, so it hides that slot.
            if (this.MothershipGalaxyFleet == entity)
            {
                this.MothershipGalaxyFleet = null;
            }
            entity.OnUndockFromController();
            entity.OnVisibilityChanged -= new EventHandler(this.GalaxyFleet_OnVisibilityChanged);
            entity.Fleet.EmpireChanged -= new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
            this.RefreshFleetPositions();
		}

		/// <summary>
		/// An own-empire fleet uses its real empire. A foreign fleet is grouped under
		/// DisplayedEmpire, so its slot follows what the active player is shown. Passing true for
		/// organizeOnCreation means that creating a new slot relays out the whole ring at once.
		/// </summary>
		public DockingSlotCursorTarget GetDockingSlotForFleet (Fleet fleet, bool createIFN = true)
		{
            View.Assert(this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.IsAlive);
            Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
            Empire slotEmpire = fleet.Empire;
            if (slotEmpire != empire)
            {
                slotEmpire = fleet.DisplayedEmpire;
            }
            if (!fleet.IsAutomated)
            {
                return this.GetDockingSlotByEmpire(slotEmpire, createIFN, true);
            }
            return this.GetAutomatedDockingSlotByEmpire(slotEmpire, createIFN, true);
		}

		/// <summary>
		/// Slots are matched by Empire reference, with at most one ordinary slot per empire. This
		/// returns null when no slot exists and createIFN is false, or when creation yields null.
		/// </summary>
		public DockingSlotCursorTarget GetDockingSlotByEmpire (Empire empire, bool createIFN = true, bool organizeOnCreation = false)
		{
			for (int i = 0; i < this.activeDockingSlots.Count; i++)
			{
				if (this.activeDockingSlots [i].Empire == empire)
				{
					return this.activeDockingSlots [i];
				}
			}
			if (createIFN)
			{
				DockingSlotCursorTarget dockingSlotForEmpire = this.CreateDockingSlotForEmpire (empire);
				if (dockingSlotForEmpire != null)
				{
					this.activeDockingSlots.Add (dockingSlotForEmpire);
					if (organizeOnCreation)
					{
						this.RefreshFleetPositions ();
					}
					return dockingSlotForEmpire;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null until a mothership has been attached and RefreshFleetPositions has run.
		/// </summary>
		public DockingSlotCursorTarget GetMothershipDockingSlot ()
		{
			return this.mothershipDockingSlot;
		}

		public virtual void SetVisible (bool visible)
		{
			// The repository is registered or unregistered only when a slot's active state
			// actually flips, so repeated calls never register the same slot twice.
			foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
			{
				if (visible && !dockingSlotCursorTarget.gameObject.activeSelf)
				{
					dockingSlotCursorTarget.gameObject.SetActive (true);
					IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService> ();
					Gui.AssertNotNull (visibleDockingSlotRepositoryService);
					visibleDockingSlotRepositoryService.Register (dockingSlotCursorTarget);
				}
				else if (!visible && dockingSlotCursorTarget.gameObject.activeSelf)
				{
					dockingSlotCursorTarget.gameObject.SetActive (false);
					IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService> ();
					Gui.AssertNotNull (visibleDockingSlotRepositoryService);
					visibleDockingSlotRepositoryService.Unregister (dockingSlotCursorTarget);
				}
			}
			// Hangars are handled only for ordinary slots, using the slot's empire and node
			// position. Hiding forces the hangar off, while showing lets the hangar decide again
			// through RefreshVisibility.
			for (int i = 0; i < this.activeDockingSlots.Count; i++)
			{
				DockingSlotCursorTarget dockingSlotCursorTarget = this.activeDockingSlots [i];
                DepartmentOfDefense departmentOfDefense = dockingSlotCursorTarget.Empire.GetAgency<DepartmentOfDefense>();
                View.AssertNotNull(departmentOfDefense);
                Hangar hangar = departmentOfDefense.GetHangar(dockingSlotCursorTarget.GameNode.NodePosition);
				if (hangar != null)
				{
					GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity (hangar) as GalaxyHangar;
					if (galaxyHangar != null)
					{
						if (!visible)
						{
							galaxyHangar.SetVisible (false);
						}
						else
						{
							galaxyHangar.RefreshVisibility ();
						}
					}
				}
			}
			// Showing ends with a full relayout, and that relayout also reapplies per-slot
			// visibility from node visibility and fleet counts.
			if (visible)
			{
				this.RefreshFleetPositions ();
			}
		}

		public void AttachMothership (Fleet mothershipFleet)
		{
			// Attaching twice does nothing, so a second mothership cannot replace the first.
			if (this.MothershipGalaxyFleet != null)
			{
				return;
			}
			GalaxyFleet galaxyEntityFromEntity = this.GetGalaxyEntityFromEntity (mothershipFleet);
            // The base undock is used on purpose. It leaves OnUndockFromController uncalled and
            // keeps the visibility and empire handlers, so the fleet stays hooked while it sits in
            // the mothership slot instead of an empire slot.
            galaxyEntityFromEntity.AbortTransition();
            base.UndockGalaxyEntity(galaxyEntityFromEntity);
            this.MothershipGalaxyFleet = galaxyEntityFromEntity;
            this.RefreshFleetPositions();
		}

		public void DetachMothership ()
		{
			if (this.MothershipGalaxyFleet == null)
			{
				return;
			}
			// The base dock is used so the handlers kept since AttachMothership are not subscribed
			// a second time.
			base.DockGalaxyEntity (this.MothershipGalaxyFleet);
			this.MothershipGalaxyFleet = null;
			this.RefreshFleetPositions ();
		}

		protected virtual void RefreshFleetPositions ()
		{
            View.Assert(this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.IsAlive);
            Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            GameNode gameNode = this.Dock as GameNode;
            // Every ordinary and automated slot is emptied and refilled from dockedGalaxyEntities.
            // Slots are never removed here. An emptied slot stays in its list, and
            // RefreshSlotsVisibility decides through HasAnyGalaxyFleetToDisplay whether it shows.
            for (int i = 0; i < this.activeDockingSlots.Count; i++)
            {
                this.activeDockingSlots[i].ClearFleet();
            }
            for (int j = 0; j < this.automatedDockingSlots.Count; j++)
            {
                this.automatedDockingSlots[j].ClearFleet();
            }
            for (int k = 0; k < this.dockedGalaxyEntities.Count; k++)
            {
                GalaxyFleet galaxyFleet = this.dockedGalaxyEntities[k];
                if (!(galaxyFleet == null) && galaxyFleet.Fleet != null && galaxyFleet.Fleet.Empire != null)
                {
                    // A slot is picked the same way as in GetDockingSlotForFleet.
                    // organizeOnCreation is false because true would re-enter this method in the
                    // middle of the loop.
                    Empire slotEmpire = (galaxyFleet.Fleet.Empire != empire) ? galaxyFleet.Fleet.DisplayedEmpire : empire;
                    DockingSlotCursorTarget dockingSlotCursorTarget = (!galaxyFleet.Fleet.IsAutomated) ? this.GetDockingSlotByEmpire(slotEmpire, true, false) : this.GetAutomatedDockingSlotByEmpire(slotEmpire, true, false);
                    dockingSlotCursorTarget.AddFleet(galaxyFleet);
                }
            }
            // At a star system, every empire with a colonized system there gets an ordinary slot
            // even if it has no fleet. This keeps that empire's place on the ring.
            if (gameNode is StarSystemNode)
            {
                foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(gameNode.NodePosition))
                {
                    this.GetDockingSlotByEmpire(colonizedStarSystem.Empire, true, false);
                }
            }
            for (int l = 0; l < this.activeDockingSlots.Count; l++)
            {
                this.activeDockingSlots[l].RefreshVisual();
            }
            for (int m = 0; m < this.automatedDockingSlots.Count; m++)
            {
                this.automatedDockingSlots[m].RefreshVisual();
            }
            // Ordinary slots take ring positions 0 to Count-1 in list order. Automated slots
            // continue from Count, and they consume a position only when they cannot share their
            // empire's slot angle.
            for (int n = 0; n < this.activeDockingSlots.Count; n++)
            {
                this.RefreshDockingSlotPosition(this.activeDockingSlots[n], n);
            }
            int nextRingIndex = this.activeDockingSlots.Count;
            for (int automatedSlotIndex = 0; automatedSlotIndex < this.automatedDockingSlots.Count; automatedSlotIndex++)
            {
                this.RefreshAutomatedDockingSlotPosition(this.automatedDockingSlots[automatedSlotIndex], ref nextRingIndex);
            }
            // Visibility is applied after positioning, and the mothership slot is rebuilt last
            // because it reads the already refreshed dockedGalaxyEntities.
            this.RefreshSlotsVisibility();
            this.RefreshMothershipDockingSlot();
		}

		/// <summary>
		/// Mirrors GetDockingSlotByEmpire for automated fleets, giving at most one automated slot
		/// per empire, kept apart from the empire's ordinary slot.
		/// </summary>
		protected DockingSlotCursorTarget GetAutomatedDockingSlotByEmpire (Empire empire, bool createIFN = true, bool organizeOnCreation = false)
		{
			for (int i = 0; i < this.automatedDockingSlots.Count; i++)
			{
				if (this.automatedDockingSlots [i].Empire == empire)
				{
					return this.automatedDockingSlots [i];
				}
			}
			if (createIFN)
			{
				DockingSlotCursorTarget dockingSlotCursorTarget = this.CreateAutomatedDockingSlotForEmpire (empire);
				if (dockingSlotCursorTarget != null)
				{
					this.automatedDockingSlots.Add (dockingSlotCursorTarget);
					if (organizeOnCreation)
					{
						this.RefreshFleetPositions ();
					}
					return dockingSlotCursorTarget;
				}
			}
			return null;
		}

		/// <summary>
		/// The search covers ordinary, automated and mothership slots, so it can return any of
		/// them. A missing slot is always created as an ordinary slot and no relayout is done.
		/// </summary>
		protected DockingSlotCursorTarget GetAnyDockingSlotByEmpire (Empire empire, bool createIFN = true)
		{
			foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
			{
				if (dockingSlotCursorTarget.Empire == empire)
				{
					return dockingSlotCursorTarget;
				}
			}
			if (createIFN)
			{
				DockingSlotCursorTarget newDockingSlot = this.CreateDockingSlotForEmpire (empire);
				if (newDockingSlot != null)
				{
					this.activeDockingSlots.Add (newDockingSlot);
					return newDockingSlot;
				}
			}
			return null;
		}

		private void RefreshMothershipDockingSlot ()
		{
			if (this.MothershipGalaxyFleet != null && this.MothershipGalaxyFleet.Fleet.Empire != null)
			{
				// The first use builds the slot, which is initialised and tinted during creation.
				// On reuse the slot is re-initialised and recoloured, because the mothership's
				// displayed empire may have changed since the last refresh.
				if (this.mothershipDockingSlot == null)
				{
					this.CreateMothershipDockingSlot ();
				}
				else
				{
					this.mothershipDockingSlot.Init (this.MothershipGalaxyFleet.Fleet.DisplayedEmpire, this.Dock as GameNode);
					DashedMeshRenderer[] dashedMeshRenderers = this.mothershipDockingSlot.GetComponentsInChildren<DashedMeshRenderer> (true);
					for (int i = 0; i < dashedMeshRenderers.Length; i++)
					{
						dashedMeshRenderers [i].MaterialPropertyBlock.SetColor (DashedMeshRenderer.GlowColorMaterialPropertyId, this.mothershipDockingSlot.Empire.Color);
					}
				}
				// The mothership is the main fleet of this slot. Every other docked fleet of the
				// same real empire is also listed here as an additional fleet, on top of appearing
				// in its empire slot.
				this.mothershipDockingSlot.ClearFleet ();
				this.mothershipDockingSlot.AddFleet (this.MothershipGalaxyFleet);
				for (int j = 0; j < this.dockedGalaxyEntities.Count; j++)
				{
					GalaxyFleet galaxyFleet = this.dockedGalaxyEntities [j];
					if (!(galaxyFleet == null) && galaxyFleet.Fleet != null && galaxyFleet.Fleet.Empire != null && galaxyFleet.Fleet.Empire == this.MothershipGalaxyFleet.Fleet.Empire)
					{
						this.mothershipDockingSlot.AddAdditionalFleet (galaxyFleet);
					}
				}
				this.mothershipDockingSlot.RefreshVisual ();
				MajorEmpire majorEmpire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as MajorEmpire;
				GameNode gameNode = this.Dock as GameNode;
                View.AssertNotNull(gameNode);
				// The slot appears once the active player has at least discovered the node, and it
				// uses the high-visibility form when the node is fully visible. Both also require
				// a fleet to display.
				bool visible = gameNode.Visibility[majorEmpire] >= EntityVisibility.Layer.Discovery;
				bool highVisibility = gameNode.Visibility[majorEmpire] >= EntityVisibility.Layer.Visible;
				this.mothershipDockingSlot.SetVisible (visible && this.mothershipDockingSlot.HasAnyGalaxyFleetToDisplay (), highVisibility);
			}
			else if (this.mothershipDockingSlot != null)
			{
				// Without an attached mothership the slot is kept for reuse, but emptied and
				// hidden rather than destroyed.
				this.mothershipDockingSlot.ClearFleet ();
				this.mothershipDockingSlot.SetVisible (false, false);
			}
		}

		private DockingSlotCursorTarget CreateDockingSlotForEmpire (Empire _empire)
		{
			// When the dock is a GameNode, the object name carries the node's localized name and
			// the empire index. Otherwise it falls back to the bare prefab-style name.
			string dockingSlotName = "DockingSlotWithHangar";
			GameNode gameNode = this.Dock as GameNode;
			if (gameNode != null)
			{
				dockingSlotName = "DockingSlotWithHangar_" + gameNode.LocalizedName + "_" + _empire.Index;
			}
			return this.CreateDockingSlotForEmpire (_empire, FleetDockingController.DockingSlotPrefab, dockingSlotName);
		}

		private void CreateMothershipDockingSlot ()
		{
			string dockingSlotName = "DockingSlot";
			GameNode gameNode = this.Dock as GameNode;
			if (gameNode != null)
			{
				dockingSlotName = "DockingSlot_" + gameNode.LocalizedName + "_mothership";
			}
			this.mothershipDockingSlot = this.CreateDockingSlotForEmpire(this.MothershipGalaxyFleet.Fleet.DisplayedEmpire, MothershipDockingSlotPrefab, dockingSlotName);
			// The mothership slot is never placed by RefreshDockingSlotPosition. Its yaw comes
			// from the registry with a default of 30 degrees, and it uses the same -4 offset as
			// ring slots.
			this.mothershipDockingSlot.transform.eulerAngles = new Vector3(0f, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("View/Galaxy/GalaxyMothership/MothershipAngle", 30f), 0f);
			this.mothershipDockingSlot.transform.localPosition = this.mothershipDockingSlot.transform.forward * -4f;
		}

		/// <summary>
		/// Uses the same naming scheme as ordinary slots, but a separate prefab getter.
		/// </summary>
		private DockingSlotCursorTarget CreateAutomatedDockingSlotForEmpire (Empire _empire)
		{
			string dockingSlotName = "AutomatedDockingSlot";
			GameNode gameNode = this.Dock as GameNode;
			if (gameNode != null)
			{
				dockingSlotName = "AutomatedDockingSlot_" + gameNode.LocalizedName + "_" + _empire.Index;
			}
			return this.CreateDockingSlotForEmpire (_empire, FleetDockingController.AutomatedDockingSlotPrefab, dockingSlotName);
		}

		/// <summary>
		/// Builds one slot from a prefab. It tints every DashedMeshRenderer with the empire colour,
		/// including inactive children, then parents the slot under this controller, initialises it
		/// for the dock's node and subscribes to its selection. It also registers the slot as
		/// visible, which is why SetVisible registers slots again only after deactivating them.
		/// </summary>
		private DockingSlotCursorTarget CreateDockingSlotForEmpire (Empire _empire, UnityEngine.Object _prefab, string _name)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate (_prefab) as GameObject;
            View.AssertNotNull(gameObject);
            gameObject.name = _name;
			DashedMeshRenderer[] dashedMeshRenderers = gameObject.GetComponentsInChildren<DashedMeshRenderer> (true);
			for (int i = 0; i < dashedMeshRenderers.Length; i++)
			{
				dashedMeshRenderers [i].MaterialPropertyBlock.SetColor (DashedMeshRenderer.GlowColorMaterialPropertyId, _empire.Color);
			}
			DockingSlotCursorTarget component = gameObject.GetComponent<DockingSlotCursorTarget> ();
            View.AssertNotNull(component);
            gameObject.transform.parent = base.transform;
			component.Init (_empire, this.Dock as GameNode);
			component.SelectionChanged += new EventHandler<CursorTargetEventArgs>(this.CursorTarget_SelectionChanged);
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService> ();
			Gui.AssertNotNull (visibleDockingSlotRepositoryService);
			visibleDockingSlotRepositoryService.Register (component);
			return component;
		}

		private void RefreshDockingSlotPosition (DockingSlotCursorTarget _dockingSlot, int _slotIndex)
		{
			// Slots are spaced 36 degrees apart. Index 0 sits at 0, index 1 at 36 and index 2 at
			// 72, and index 10 reaches 360, which lands on the same angle as index 0.
			float y = 36 * _slotIndex;
			GameObject gameObject = _dockingSlot.gameObject;
			gameObject.transform.eulerAngles = new Vector3(0f, y, 0f);
			// The rotated forward vector scaled by -4 places the slot four units from the
			// controller's pivot, on the side opposite its facing.
			gameObject.transform.localPosition = gameObject.transform.forward * -4f;
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService> ();
			Gui.AssertNotNull (visibleDockingSlotRepositoryService);
			visibleDockingSlotRepositoryService.NotifyPositionChanged (_dockingSlot);
		}

		/// <summary>
		/// An automated slot whose empire has an ordinary slot active in the hierarchy takes that
		/// slot's yaw, with the AutomatedFleetSlotForwardDelta distance. Otherwise it takes the
		/// next free ring angle and advances the shared counter. For example, with 3 ordinary slots
		/// and a lone automated slot, that slot lands at 108 degrees and the counter becomes 4.
		/// </summary>
		private void RefreshAutomatedDockingSlotPosition (DockingSlotCursorTarget _dockingSlot, ref int _additionalSlotIndex)
		{
			DockingSlotCursorTarget dockingSlotByEmpire = this.GetDockingSlotByEmpire (_dockingSlot.Empire, false, false);
			float y = 0f;
			float d = -4f;
			if (dockingSlotByEmpire != null && dockingSlotByEmpire.gameObject.activeInHierarchy)
			{
				d = FleetDockingController_DiplomaticState.AutomatedFleetSlotForwardDelta;
				y = dockingSlotByEmpire.transform.eulerAngles.y;
			}
			else
			{
				d = FleetDockingController_DiplomaticState.SlotForwardDelta;
				y = 36 * _additionalSlotIndex;
				_additionalSlotIndex++;
			}
			_dockingSlot.transform.eulerAngles = new Vector3(0f, y, 0f);
			_dockingSlot.transform.localPosition = _dockingSlot.transform.forward * d;
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService> ();
			Gui.AssertNotNull (visibleDockingSlotRepositoryService);
			visibleDockingSlotRepositoryService.NotifyPositionChanged (_dockingSlot);
		}

		/// <summary>
		/// All ordinary and automated slots share one node visibility test against the active
		/// player's empire, and each is then gated by whether it has any fleet to display.
		/// </summary>
		private void RefreshSlotsVisibility ()
		{
			GameNode gameNode = this.Dock as GameNode;
            View.AssertNotNull(gameNode);
            MajorEmpire majorEmpire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as MajorEmpire;
			bool visible = gameNode.Visibility[majorEmpire] >= EntityVisibility.Layer.Discovery;
			bool highVisibility = gameNode.Visibility[majorEmpire] >= EntityVisibility.Layer.Visible;
			for (int i = 0; i < this.activeDockingSlots.Count; i++)
			{
				DockingSlotCursorTarget dockingSlotCursorTarget = this.activeDockingSlots [i];
				dockingSlotCursorTarget.SetVisible (visible && dockingSlotCursorTarget.HasAnyGalaxyFleetToDisplay (), highVisibility);
			}
			for (int j = 0; j < this.automatedDockingSlots.Count; j++)
			{
				DockingSlotCursorTarget dockingSlotCursorTarget = this.automatedDockingSlots [j];
				dockingSlotCursorTarget.SetVisible (visible && dockingSlotCursorTarget.HasAnyGalaxyFleetToDisplay (), highVisibility);
			}
		}

		private void SwitchBetweenDockAndHangarIFN (GameNode _node, Empire _empire, CollectionChangeAction _action)
		{
			// This ensures the empire has an ordinary slot even when nothing moves it into view.
			// No relayout is done here.
			DockingSlotCursorTarget dockingSlotCursorTarget = this.GetDockingSlotByEmpire (_empire, true, false);
            View.AssertNotNull(dockingSlotCursorTarget);
            DepartmentOfDefense departmentOfDefense = _empire.GetAgency<DepartmentOfDefense>();
			Hangar hangar = departmentOfDefense.GetHangar(_node.NodePosition);
			if (hangar == null)
			{
				return;
			}
			GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
            View.AssertNotNull(galaxyHangar);
            // The hangar's active state is read before and after RefreshVisibility, so only a real
            // appear or disappear moves the selection.
            bool wasActive = galaxyHangar.gameObject.activeSelf;
            galaxyHangar.RefreshVisibility();
            bool isActive = galaxyHangar.gameObject.activeSelf;
			GalaxyHangarCursorTarget galaxyHangarCursorTarget = galaxyHangar.CursorTarget as GalaxyHangarCursorTarget;
            View.AssertNotNull(galaxyHangarCursorTarget);
            // If a selected hangar just vanished, the selection falls back to the docking slot. If
            // a selected slot's hangar just appeared, the hangar is selected when it holds ships,
            // and otherwise the cursor returns to the plain galaxy cursor.
            if (galaxyHangarCursorTarget.Selected && wasActive && !isActive)
			{
                this.cursorService.Target.Select(dockingSlotCursorTarget);
			}
			else if (dockingSlotCursorTarget.Selected && !wasActive && isActive)
			{
				if (hangar.ShipsCount > 0)
				{
                    this.cursorService.Target.Select(galaxyHangarCursorTarget);
                }
				else
				{
                    this.cursorService.Target.ChangeCursor(typeof(GalaxyCursor), new object[0]);
				}
			}
		}

		/// <summary>
		/// Only asks the empire's hangar at this node, if one exists, to recompute its visibility.
		/// </summary>
		private void UpdateHangarVisibilityIFN (GameNode _node, Empire _empire, CollectionChangeAction _action)
		{
            DepartmentOfDefense departmentOfDefense = _empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar = departmentOfDefense.GetHangar(_node.NodePosition);
			if (hangar == null)
			{
				return;
			}
			GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
            View.AssertNotNull(galaxyHangar);
            galaxyHangar.RefreshVisibility();
		}

		private void SelectDockingSlotCursorTarget (DockingSlotCursorTarget _dockingSlot)
		{
			// The slot's galaxy fleets are taken as garrisons, so the hangar can be appended to
			// the same list.
			List<GalaxyGarrison> list = _dockingSlot.GalaxyFleets.Select<GalaxyFleet, GalaxyGarrison>(garrison => garrison).ToList<GalaxyGarrison>();
			Mothership mothership = null;
			// Only the first fleet is checked for a mothership. An empty slot leaves mothership
			// null, so the hangar is then included.
			if (list.Count > 0)
			{
                Fleet fleet = list[0].Garrison as Fleet;
                Game.AssertNotNull(fleet);
                mothership = Mothership.GetMothershipInFleet(fleet);
			}
			// The hangar joins the selection unless that first fleet carries an attached
			// mothership. It is added only if the galaxy entity factory already holds its game
			// object.
			if (mothership == null || !mothership.IsAttached)
			{
                DepartmentOfDefense departmentOfDefense = _dockingSlot.Empire.GetAgency<DepartmentOfDefense>();
				Hangar hangar = departmentOfDefense.GetHangar(_dockingSlot.GameNode.NodePosition);
				if (hangar != null)
				{
                    IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
					GameObject gameObject;
					if (galaxyEntityFactoryService.TryGetValue(hangar.GUID, out gameObject))
					{
						GalaxyHangar component = gameObject.GetComponent<GalaxyHangar>();
						list.Add(component);
					}
				}
			}
			ICursorService activeCursorService = Services.GetService<ICursorService>();
			if (activeCursorService != null)
			{
				// The cursor argument array passes the garrison list, the slot and the dock, in
				// that order.
				activeCursorService.ChangeCursor(typeof(DockingGalaxyGarrisonCursor), new object[]
				{
					list,
					_dockingSlot,
					this.Dock
				});
			}
		}

		/// <summary>
		/// The slot may be created here with a full relayout. FollowedGalaxyFleet is set after
		/// Select because CursorTarget_SelectionChanged clears it.
		/// </summary>
		private void SelectArrivingFleet (GalaxyFleet _galaxyFleet)
		{
			DockingSlotCursorTarget dockingSlotForFleet = this.GetDockingSlotForFleet (_galaxyFleet.Fleet, true);
            View.AssertNotNull(dockingSlotForFleet);
            this.cursorService.Target.Select(dockingSlotForFleet);
			this.FollowedGalaxyFleet = _galaxyFleet;
		}

		/// <summary>
		/// A leaving fleet is selected through its own cursor target, and following stops.
		/// </summary>
		private void SelectLeavingFleet (GalaxyFleet _galaxyFleet)
		{
            this.cursorService.Target.Select(_galaxyFleet.CursorTarget);
			this.FollowedGalaxyFleet = null;
		}

		/// <summary>
		/// Any selection change on a slot drops the followed fleet, whether the slot was selected
		/// or deselected. Only a slot becoming selected opens the garrison cursor.
		/// </summary>
		private void CursorTarget_SelectionChanged (object sender, CursorTargetEventArgs args)
		{
			this.FollowedGalaxyFleet = null;
			if (!(sender is DockingSlotCursorTarget))
			{
				return;
			}
			DockingSlotCursorTarget dockingSlotCursorTarget = sender as DockingSlotCursorTarget;
			if (dockingSlotCursorTarget.Selected)
			{
				this.SelectDockingSlotCursorTarget (dockingSlotCursorTarget);
			}
		}

		/// <summary>
		/// A galaxy fleet's visibility only affects which slots show, so layout is left alone.
		/// </summary>
		private void GalaxyFleet_OnVisibilityChanged (object sender, EventArgs e)
		{
			this.RefreshSlotsVisibility ();
		}

		// A released GalaxyFleet has no Fleet left to unsubscribe from (GalaxyFleet.Release nulls it).
		private void UnsubscribeFromGalaxyFleet (GalaxyFleet galaxyFleet)
		{
			// The handler delegates are created anew for removal, and since they wrap the same
			// instance method they still match the subscribed ones.
			galaxyFleet.OnVisibilityChanged -= new EventHandler (this.GalaxyFleet_OnVisibilityChanged);
			if (galaxyFleet.Fleet != null)
			{
				galaxyFleet.Fleet.EmpireChanged -= new EventHandler<EventArgs> (this.Fleet_EmpireChanged);
			}
		}

		/// <summary>
		/// A fleet whose empire became null is skipped. RefreshFleetPositions would ignore such a
		/// fleet anyway.
		/// </summary>
		private void Fleet_EmpireChanged (object sender, EventArgs e)
		{
			Fleet fleet = sender as Fleet;
			if (fleet != null && fleet.Empire != null)
			{
				this.RefreshFleetPositions ();
			}
		}

		/// <summary>
		/// Handles a fleet entering or leaving the dock. It ignores non-fleet elements and docks
		/// that are not GameNodes.
		/// </summary>
		private void Dock_OnDockedEntitiesCollectionChanged (object sender, CollectionChangeEventArgs e)
		{
			Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
			Fleet fleet = e.Element as Fleet;
			if (fleet == null)
			{
				return;
			}
			GameNode gameNode = this.Dock as GameNode;

            if (gameNode == null)
			{
				return;
			}

            // Any action other than Add, including Refresh, unhooks the fleet's visual and
            // composition handlers.
            if (e.Action == CollectionChangeAction.Add)
			{
				fleet.VisualChanged += new EventHandler (this.Fleet_VisualChanged);
				fleet.CompositionChanged += new EventHandler (this.Fleet_CompositionChanged);
			}
			else
			{
				fleet.VisualChanged -= new EventHandler (this.Fleet_VisualChanged);
				fleet.CompositionChanged -= new EventHandler (this.Fleet_CompositionChanged);
			}

            this.UpdateHangarVisibilityIFN(gameNode, empire, e.Action);
            GalaxyFleet galaxyFleet = GalaxyEntity.GetGalaxyEntity(fleet) as GalaxyFleet;
			bool isInGalaxyOverview = Gui.GuiGameWindowService.CurrentGalaxyViewLevel is GalaxyViewLevel_GalaxyOverview;

            // Only one selection action runs per change. A followed fleet that leaves alive is
            // selected outside the dock. Otherwise, a selected fleet arriving while the galaxy
            // overview is shown selects its slot. Failing both, the dock-or-hangar swap is tried.
            if (this.FollowedGalaxyFleet != null && this.FollowedGalaxyFleet == galaxyFleet && !galaxyFleet.Fleet.Destroyed && e.Action == CollectionChangeAction.Remove)
			{
				this.SelectLeavingFleet (galaxyFleet);
			}
			else if (galaxyFleet != null && galaxyFleet.CursorTarget.Selected && e.Action == CollectionChangeAction.Add && isInGalaxyOverview)
			{
				this.SelectArrivingFleet (galaxyFleet);
			}
			else
			{
				this.SwitchBetweenDockAndHangarIFN (gameNode, empire, e.Action);
			}
		}

		/// <summary>
		/// The sender is not used, so every slot redraws whichever fleet changed.
		/// </summary>
		private void Fleet_VisualChanged (object sender, EventArgs e)
		{
			foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
			{
				dockingSlotCursorTarget.RefreshVisual ();
			}
		}

		private void Fleet_CompositionChanged (object sender, EventArgs e)
		{
			foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
			{
				dockingSlotCursorTarget.RefreshVisual ();
			}
		}

		/// <summary>
		/// Loaded on first use and cached in a static field shared by every controller. Unity's
		/// null comparison also triggers a reload if the cached asset was destroyed.
		/// </summary>
		public static UnityEngine.Object DockingSlotPrefab
		{
			get
			{
				if (FleetDockingController.dockingSlotPrefab == null)
				{
					FleetDockingController.dockingSlotPrefab = Resources.Load ("Prefabs/Game/Dock/DockingSlotWithHangar");
				}
				return FleetDockingController.dockingSlotPrefab;
			}
		}

		public static UnityEngine.Object MothershipDockingSlotPrefab
		{
			get
			{
				if (FleetDockingController.mothershipDockingSlotPrefab == null)
				{
					FleetDockingController.mothershipDockingSlotPrefab = Resources.Load ("Prefabs/Game/Dock/DockingSlot");
				}
				return FleetDockingController.mothershipDockingSlotPrefab;
			}
		}

		/// <summary>
		/// Loads the same resource path as the mothership prefab, but caches it in its own field.
		/// </summary>
		public static UnityEngine.Object AutomatedDockingSlotPrefab
		{
			get
			{
				if (FleetDockingController.automatedDockingSlotPrefab == null)
				{
					FleetDockingController.automatedDockingSlotPrefab = Resources.Load ("Prefabs/Game/Dock/DockingSlot");
				}
				return FleetDockingController.automatedDockingSlotPrefab;
			}
		}


		/// <summary>
		/// Set only by AttachMothership. While attached, this fleet was taken out through the base
		/// undock and is shown in mothershipDockingSlot instead of an empire slot.
		/// </summary>
		public GalaxyFleet MothershipGalaxyFleet { get; private set; }


		/// <summary>
		/// Set when an arriving fleet's slot is selected, and cleared by any slot selection change,
		/// by selecting a leaving fleet and by Release.
		/// </summary>
		public GalaxyFleet FollowedGalaxyFleet { get; private set; }

		IDock<Fleet> IDockingController<Fleet, GalaxyFleet>.Dock
		{
			get
			{
				return this.Dock;
			}
		}

        /// <summary>
        /// Yields ordinary slots, then automated slots, then the mothership slot. The null checks
        /// let it return nothing before Ignite or after partial teardown.
        /// </summary>
        public IEnumerable<DockingSlotCursorTarget> DockingSlots
		{
			get
			{
				if (this.activeDockingSlots != null)
				{
					for (int i = 0; i < this.activeDockingSlots.Count; i++)
					{
						yield return this.activeDockingSlots [i];
					}
				}
				if (this.automatedDockingSlots != null)
				{
					for (int i = 0; i < this.automatedDockingSlots.Count; i++)
					{
						yield return this.automatedDockingSlots [i];
					}
				}
				if (this.mothershipDockingSlot != null)
				{
					yield return this.mothershipDockingSlot;
				}
				yield break;
			}
		}

		private static UnityEngine.Object dockingSlotPrefab = null;

		private static UnityEngine.Object mothershipDockingSlotPrefab;

		private static UnityEngine.Object automatedDockingSlotPrefab;

		/// <summary>
		/// Ordinary per-empire slots. Their list order fixes their ring positions.
		/// </summary>
		protected List<DockingSlotCursorTarget> activeDockingSlots;

		protected DockingSlotCursorTarget mothershipDockingSlot;

		/// <summary>
		/// Per-empire slots for automated fleets, placed beside their empire's ordinary slot or
		/// after all ordinary slots.
		/// </summary>
		protected List<DockingSlotCursorTarget> automatedDockingSlots;

		/// <summary>
		/// Held weakly and checked through IsAlive in RefreshFleetPositions. Release nulls it, and
		/// nothing reassigns it afterwards.
		/// </summary>
		private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepositoryService;

        private Cyrotor.WeakReference<ICursorService> cursorService;
}
