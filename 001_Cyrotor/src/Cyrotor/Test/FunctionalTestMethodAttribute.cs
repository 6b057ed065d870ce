using System;

namespace Cyrotor.Test
{
    /// <summary>
    /// Attribute to register a functional test in the interface, for in game test.
    /// Test are launched in a coroutine.
    /// </summary>
    public class FunctionalTestMethodAttribute : TestMethodAttribute
    {
        /// <summary>
        /// Functional tests always run in Application scope; only the category can be chosen.
        /// </summary>
        public FunctionalTestMethodAttribute(string category = "_default")
            : base(category, Scope.Application)
        { 
        }
    }
}
