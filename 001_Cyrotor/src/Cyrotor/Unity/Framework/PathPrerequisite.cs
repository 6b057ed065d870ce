/*
 * Prerequisite that holds a simulation path parsed from its text content and is met when that path
 * reports a simulation object as valid, with Inverted flipping the answer. The context-based Check
 * only validates the context and forwards its simulation object.
 */
#region Using Directives

using System;
using Cyrotor.Path;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

#endregion

namespace Cyrotor.Unity.Framework
{
    public class PathPrerequisite : Prerequisite
    {
        #region Fields
        
        private SimulationPath simulationPath;
        
        #endregion
        
        #region ctor

        public PathPrerequisite()
        {
        }

        public PathPrerequisite(string path, bool inverted, params string[] flags)
            : base(inverted, flags)
        {
            this.PrerequisiteContent = path;
        }
        #endregion

        #region properties
        [XmlText]
        public override string PrerequisiteContent 
        { 
            get 
            { 
                // The getter returns an empty string when no content has been assigned.
                return this.simulationPath == null ? 
                    string.Empty : 
                    this.simulationPath.ToString();
            }
            // Parsing happens here, once per assignment, so Check works on the already-built
            // SimulationPath; the getter rebuilds the text from that object rather than returning
            // the assigned string.
            set { this.simulationPath = new SimulationPath(value); }
        }
        #endregion

        #region Checkers

        public bool Check(SimulationObject simulationObject)
        {
            if (simulationObject == null)
            {
                throw new ArgumentNullException("simulationObject");
            }

            // Validation uses the CheckValidity navigator semantic on the given object.
            bool result = this.simulationPath.IsSimulationObjectValid(simulationObject, PathNavigatorSemantic.CheckValidity);
            return this.Inverted ? (result) == false : result;
        }

        public override bool Check(PrerequisiteContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.SimulationObject == null)
            {
                throw new ArgumentException("The prerequisite context must contains a valid simulation object reference.", "context");
            }

            return this.Check(context.SimulationObject);
        }

        #endregion
        #region FalsePrerequisite stuff

        public override string ToString()
        {
            return this.PrerequisiteContent;
        }
        #endregion
    }
}
