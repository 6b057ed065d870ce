using System;

namespace Cyrotor.Test
{
    /// <summary>
    /// Attribute used to register a unit test routine.
    /// Unit test are expected to be handled all at once at launch time (synchronous test).
    /// </summary>
    public class UnitTestMethodAttribute : TestMethodAttribute
    {
        /// <summary>
        /// Unlike functional tests, unit tests may pick their scope, which defaults to Global.
        /// </summary>
        public UnitTestMethodAttribute(string category = "_default", Scope applicationScope = Scope.Global)
            : base(category, applicationScope)
        { 
        }
    }
}
