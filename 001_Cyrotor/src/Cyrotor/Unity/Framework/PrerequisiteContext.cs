/*
 * Bundles the simulation object and the interpreter context that a prerequisite is checked
 * against, so path prerequisites read the object and interpreter prerequisites read the registry
 * of named values.
 */
#region Using Directives

using System;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

#endregion

namespace Cyrotor.Unity.Framework
{
    public class PrerequisiteContext : IDecisionMakerContext
    {
        #region Ctor

        public PrerequisiteContext()
        {
            this.SimulationObject = null;
            this.InterpreterContext = new InterpreterContext();
        }

        public PrerequisiteContext(SimulationObject simulationObject)
        {
            this.SimulationObject = simulationObject;
            this.InterpreterContext = new InterpreterContext();
        }

        /// <summary>
        /// This overload stores the given interpreter context as is, sharing it with the caller,
        /// and stores null if null is passed.
        /// </summary>
        public PrerequisiteContext(SimulationObject simulationObject, InterpreterContext interpreterContext)
        {
            this.SimulationObject = simulationObject;
            this.InterpreterContext = interpreterContext;
        }

        #endregion

        #region Properties

        public SimulationObject SimulationObject { get; set; }

        public InterpreterContext InterpreterContext { get; set; }

        #endregion

        #region Public Methods

        public void Register(StaticString name, object value)
        {
            if (this.InterpreterContext == null)
            {
                // Reached only when the context was set to null, through the three-argument
                // constructor or the setter.
                throw new SystemException("The interpreter context must be instantiated.");
            }

            this.InterpreterContext.Register(name, value);
        }

        public void CopyContentTo(PrerequisiteContext target)
        {
            if (target == null)
            {
                target = new PrerequisiteContext(this.SimulationObject);
            }
            else
            {
                // The simulation object is shared by reference; the interpreter registry is then
                // copied entry by entry, replacing what the target held.
                target.SimulationObject = this.SimulationObject;
            }

            this.InterpreterContext.CopyContentTo(target.InterpreterContext);
        }

        #endregion
    }
}
