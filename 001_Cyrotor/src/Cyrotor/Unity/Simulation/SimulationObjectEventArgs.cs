using System;
using Cyrotor.Collections;

namespace Cyrotor.Unity.Simulation {
    /// <summary>Defines a set of arguments to use with the <see cref="SimulationObject"/> events.</summary>
    /// <seealso cref="System.EventArgs"/>
    public class SimulationObjectEventArgs : EventArgs {
        /// <summary>Initializes a new instance of the <see cref="SimulationObjectEventArgs"/> class.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/>.</param>
        public SimulationObjectEventArgs(SimulationObject simulationObject) {
            // The object is set once here, and the private setter keeps it fixed for every handler
            // of the event.
            this.SimulationObject = simulationObject;
        }

        /// <summary>Gets the <see cref="SimulationObject"/>.</summary>
        public SimulationObject SimulationObject { get; private set; }
    }
}
