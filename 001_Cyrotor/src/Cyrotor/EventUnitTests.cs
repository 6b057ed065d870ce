#if ENABLE_DIAGNOSTICS

#region Using Directives

using Cyrotor;
using Cyrotor.Debug;
using Cyrotor.Test;

using System;

#endregion

namespace Cyrotor
{
    public class EventUnitTests
    {
        #region Constants

        public const int EventCount = 1000;

        #endregion


        #region Public Methods

        [UnitTestMethod("Framework/Event", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_CSharpEvent_PerformanceTest()
        {
            var timer = new HighPerformanceCounter();
            var unitTests = new EventUnitTests();

            timer.Start();

            for (int i = 0; i < EventCount; ++i)
                unitTests.Test += TestDelegate;
            unitTests.InvokeCSharpEvent(new EventArgs());
            for (int i = 0; i < EventCount; ++i)
                unitTests.Test -= TestDelegate;
            unitTests.InvokeCSharpEvent(new EventArgs());

            timer.Stop();

            Diagnostics.Log(Diagnostics.Flags.Editor, "+= and -= of {0} delegates to c# event: {1:0.00} ms", EventCount, timer.Duration * 1000);
        }

        [UnitTestMethod("Framework/Event", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_CyrotorEvent_PerformanceTest()
        {
            var timer = new HighPerformanceCounter();
            var unitTests = new EventUnitTests();

            timer.Start();

            for (int i = 0; i < EventCount; ++i)
                unitTests.CyrotorTest += TestDelegate;
            unitTests.InvokeCyrotorEvent(new EventArgs());
            for (int i = 0; i < EventCount; ++i)
                unitTests.CyrotorTest -= TestDelegate;
            unitTests.InvokeCyrotorEvent(new EventArgs());

            timer.Stop();

            Diagnostics.Log(Diagnostics.Flags.Editor, "+= and -= of {0} delegates to c# event: {1:0.00} ms", EventCount, timer.Duration * 1000);
        }

        public void InvokeCSharpEvent(EventArgs eventArgs)
        {
            if (this.Test != null)
                this.Test(this, eventArgs);
        }

        public void InvokeCyrotorEvent(EventArgs eventArgs)
        {
            ((IEventController<EventArgs>)this.CyrotorTest).Invoke(this, eventArgs);
        }

        #endregion


        #region Public Events

        public event EventHandler<EventArgs> Test;

        public Event<EventArgs> CyrotorTest = new Event<EventArgs>();

        #endregion


        #region Private Methods

        private static void TestDelegate(object sender, EventArgs e)
        {

        }

        #endregion
    }
}

#endif
