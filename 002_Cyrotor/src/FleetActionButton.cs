/*
 * Base class for fleet actions shown as a push button rather than a toggle. Load hides the toggle
 * and shows the button, and Bind shows the action-point group and hides the execution stock. A
 * click starts the entity action.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion


    public abstract class FleetActionButton : FleetActionControl
    {
        #region Methods

        public override void Load(StaticString actionDefinitionName)
        {
            base.Load(actionDefinitionName);
            this.fleetActionItem.Toggle.Visible = false;
            this.fleetActionItem.Button.Visible = true;
        }

        public override void Bind(IGameEntity entity, Empire playerEmpire)
        {
            base.Bind(entity, playerEmpire);
            this.fleetActionItem.ActionPointGroup.Visible = true;
            this.fleetActionItem.ExecutionStockGroup.Visible = false;
        }

        /// <summary>
        /// Virtual so that subclasses can choose a target first, as the attack button does before
        /// starting.
        /// </summary>
        protected virtual void OnClickCb(UnityEngine.GameObject obj = null)
        {
            this.StartEntityAction();
        }

        #endregion
    }
