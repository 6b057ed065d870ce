using System;

namespace Cyrotor.Test
{
    /// <summary>
    /// Attributes used to flag functions as unit tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public abstract class TestMethodAttribute : Attribute
    {
        /// <summary>
        /// The class is abstract. TestResult tells unit tests from functional tests by which
        /// subclass is applied.
        /// </summary>
        public TestMethodAttribute(string category = "_default", Scope applicationScope = Scope.Global)
        {
            this.ApplicationScope = applicationScope;
            this.Category = category;
        }

        #region Properties

        /// <summary>
        /// Gets the name of the category to be assigned to all the tests generated from this template. 
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// Gets the scope under which the test will run.
        /// </summary>
        public Scope ApplicationScope { get; private set; }

        #endregion
        
        /// <summary>
        /// Determined in which area of the game the test will be run
        /// </summary>
        public enum Scope
        {
            /// <summary>
            /// Default scope for unit tests when none is given.
            /// </summary>
            Global,
            Outgame,
            Application,
            Game,
        };
    }
}
