/*
 * A fleet action toggle for actions that initiate an empire-local action. It finds the
 * empire-local action on the fleet's node through the player's DepartmentOfLabour. While that
 * action is in its Main state, the toggle is enabled only if the initiating definition accepts the
 * fleet as a contender.
 */
#region Using directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#endregion

    public class EmpireLocalActionToggle : FleetActionToggle
    {
        #region Properties
        public StaticString EmpireLocalActionDefinitionName
        {
            get
            {
                // The cast throws NullReferenceException if the bound definition is not an
                // InitiateEmpireActionFleetActionDefinition.
                return (this.EntityActionDefinition as InitiateEmpireActionFleetActionDefinition).EmpireLocalActionReference;
            }
        }
        #endregion

        #region Methods
        protected override void DoRefresh()
        {
            // Runs the base refresh first, so the SetEnable call below is the last word on the
            // toggle's enabled state.
            base.DoRefresh();

            var entityAction = this.GetEntityAction();
            var empireLocalAction = entityAction as EmpireLocalAction;
            if (empireLocalAction != null)
            {
                if (empireLocalAction.State == EntityActionState.Main)
                {
                    this.fleetActionItem.SetEnable(this.CanFleetParticipate(empireLocalAction));
                }
            }
        }

        protected override EntityAction GetEntityAction()
        {
            var gameNode = this.Fleet.GetGameNode();
            var departmentOfLabour = this.PlayerEmpire.GetAgency<DepartmentOfLabour>();
            // Returns the empire-local action on the fleet's current node; when none is found,
            // DoRefresh leaves the base state untouched.
            return departmentOfLabour.GetEmpireLocalActionOnNode(gameNode);
        }

        protected bool CanFleetParticipate(EmpireLocalAction empireLocalAction)
        {
            Gui.AssertNotNull(empireLocalAction);
            return empireLocalAction.Context_InitiatedAction.InitiateActionDefinition.CheckContender(this.Fleet);
        }
        #endregion
    }
