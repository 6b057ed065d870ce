using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Cyrotor.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Cyrotor.Test
{
    /// <summary>
    /// Represents the result of a test (functional or unit).
    /// </summary>
    public class TestResult
    {
        #region Fields
        /// <summary>
        /// The state of the unit test.
        /// </summary>
        public enum TestState
        {
            /// <summary>
            /// Zero, so an unset state reads as not evaluated.
            /// </summary>
            NotEvaluated = 0,
            Running,
            Success,
            Failed,
        }
        /// <summary>
        /// The type of the test.
        /// </summary>
        public enum TestType
        {
            UnitTest,
            FunctionalTest,
        }
        /// <summary>
        /// The name of the file where the test has been defined.
        /// </summary>
        private string fileName;
        /// <summary>
        /// The line number of the method where the test has been defined.
        /// </summary>
        private int fileLineNumber;
        /// <summary>
        /// The coroutine handling the test in case of functional testing.
        /// </summary>
        private Coroutine couroutine;
        /// <summary>
        /// The path where the test result should be written. Writing the result of a test allows another process to detect when a test is finished without having to parse diagnostics.
        /// The file is written in the exact moment the test is over (either succeded or failed).
        /// </summary>
        private string resultFilePath;
        /// <summary>
        /// List of important logs emmitted during the test that lead the test to failing.
        /// </summary>
        [JsonProperty("ErrorMessages", Order = 1)]
        private List<Cyrotor.Diagnostics.LogMessage> importantMessages = new List<Cyrotor.Diagnostics.LogMessage>();
        #endregion

        /// <summary>
        /// A null attribute throws, and a null fileName becomes empty. Line info is usually
        /// supplied later through SetFileInfo.
        /// </summary>
        public TestResult(MethodInfo methodInfo, TestMethodAttribute attribute, string fileName = null, int fileLineNumber = -1)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            MethodInfo          = methodInfo;
            ExecutionScope      = attribute.ApplicationScope;
            TestCategory        = attribute.Category;
            State               = TestState.NotEvaluated;
            this.fileName       = fileName ?? string.Empty;
            this.fileLineNumber = fileLineNumber;

            if (attribute is UnitTestMethodAttribute)
            {
                // A method that takes parameters still gets a result, but with MethodInfo null, so
                // it cannot be invoked.
                if (methodInfo.GetParameters().Length != 0)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Editor, "Unit test method '{0}' have a UnitTestResult parameter. It is obsolete, a unit test method must be parameterless.", methodInfo.Name);
                    this.MethodInfo = null;
                }

                this.Type = TestType.UnitTest;
            }
            else if (attribute is FunctionalTestMethodAttribute)
            {
                // Functional tests are driven step by step as coroutines, so the method must
                // return IEnumerator.
                if (this.MethodInfo.ReturnType != typeof(System.Collections.IEnumerator))
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Editor, "Functional test method '{0}' must be a coroutine.", methodInfo.Name);
                    this.MethodInfo = null;
                }

                // An attribute of neither subclass leaves Type at its default value, UnitTest.
                this.Type = TestType.FunctionalTest;
            }
        }
        #region Properties

        /// <summary>
        /// Gets the scope under which the test will run.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TestMethodAttribute.Scope ExecutionScope { get; private set; }
        /// <summary>
        /// Gets the type of the test.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TestType Type { get; private set; }
        /// <summary>
        /// Gets the method executing the test (not written with the result: its reflection data refers back to itself).
        /// </summary>
        [JsonIgnore]
        public MethodInfo MethodInfo { get; private set; }
        /// <summary>
        /// Gets the state of the test.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TestState State { get; private set; }
        /// <summary>
        /// Gets the message transmited by the test.
        /// </summary>
        public string TestMessage { get; private set; }
        /// <summary>
        /// Gets the category of the test.
        /// </summary>
        public string TestCategory { get; private set; }
        /// <summary>
        /// Gets whether this test is finished.
        /// </summary>
        [JsonIgnore]
        public bool IsFinished { get { return this.State == TestState.Failed || this.State == TestState.Success; } }
        /// <summary>
        /// Gets the name of the file in which the test is defined.
        /// </summary>
        public string FileName { get { return this.fileName; } }
        /// <summary>
        /// Gets the line number in which the test is defined.
        /// </summary>
        public int FileLineNumber { get { return this.fileLineNumber; } }

        #endregion

        #region Statics

        /// <summary>
        /// Gets the tests available the specified assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="methodName">Get only the tests with the specified name.</param>
        /// <returns></returns>
        public static IEnumerable<TestResult> GetTestsFromAssembly(string assemblyName, string methodName = null)
        {
            // The argument is an assembly name, not a path. Assembly.Load throws if the name
            // cannot be found.
            Assembly assembly = Assembly.Load(assemblyName);

            foreach (Type subType in assembly.GetTypes())
            {
                // Only static methods are scanned, because tests are invoked with a null target
                // and no arguments.
                foreach (MethodInfo methodInfo in subType.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (methodName != null && methodInfo.Name != methodName)
                    {
                        continue;
                    }

                    // Asking for the base attribute type also returns both test subclasses. Each
                    // attribute found yields its own result.
                    Attribute[] attributes = Attribute.GetCustomAttributes(methodInfo, typeof(TestMethodAttribute));
                    for (int attributeIndex = 0; attributeIndex != attributes.Length; ++attributeIndex)
                    {
                        TestMethodAttribute testAttribute = attributes[attributeIndex] as TestMethodAttribute;
                        if (testAttribute == null)
                        {
                            continue;
                        }

                        yield return new TestResult(methodInfo, testAttribute);
                    }
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Sets the filename and line number of file where the test has been defined.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="lineNumber"></param>
        public void SetFileInfo(string fileName, int lineNumber)
        {
            this.fileName = fileName;
            this.fileLineNumber = lineNumber;
        }
        /// <summary>
        /// Signals that the test has failed.
        /// </summary>
        public void Fail()
        {
            // State is set before OnTestFinished so that the JSON file and the TestResult variable
            // record the final state.
            State = TestState.Failed;
            OnTestFinished();
            Jenkins.Log("Test failed.");
            Diagnostics.LogError("Test failed.");
        }
        /// <summary>
        /// Signals that the test has failed and specifies the error.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Fail(string message, params object[] args)
        {
            State = TestState.Failed;
            if (message != null)
            {
                // A null message keeps the previous TestMessage.
                TestMessage = string.Format(message, args);
            }

            OnTestFinished();
            Jenkins.Log("Test failed with message: {0}.", this.TestMessage);
            Diagnostics.LogError("Test failed with message: {0}.", TestMessage);

        }
        /// <summary>
        /// Signals that the test has succeed.
        /// </summary>
        public void Success()
        {
            State = TestState.Success;
            OnTestFinished();
            Jenkins.Log("Test succeed.");
        }
        /// <summary>
        /// Signals that the test has succeed and specifies additional informations.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Success(string message, params object[] args)
        {
            State = TestResult.TestState.Success;
            if (message != null)
            {
                TestMessage = string.Format(message, args);
            }
            OnTestFinished();
            Jenkins.Log("Test succeed with message: {0}.", this.TestMessage);
        }
        /// <summary>
        /// Determines if this test should be active.
        /// </summary>
        /// <param name="unitTestActive"></param>
        /// <param name="functionalTestActive"></param>
        /// <returns></returns>
        public bool IsActive(bool unitTestActive, bool functionalTestActive)
        {
            if (unitTestActive && this.Type == TestType.UnitTest)
            {
                return true;
            }
            else if (functionalTestActive && this.Type == TestType.FunctionalTest)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Resets the tests to the default state.
        /// </summary>
        public void Reset()
        {
            // Puts the test back so that Start can run it again.
            State = TestState.NotEvaluated;
            TestMessage = string.Empty;
            couroutine = null;
        }
        /// <summary>
        /// Starts the test.
        /// </summary>
        /// <param name="resultFilePath"></param>
        public void Start(string resultFilePath = null)
        {
            // A unit test does nothing here; its body runs entirely in the first Run call.
            State = TestState.Running;
            this.resultFilePath = resultFilePath;

            if (this.Type == TestType.FunctionalTest)
            {
                // Only functional tests listen to logs. OnTestFinished removes the handler again.
                Diagnostics.MessageLogged += OnDiagnosticsMessageLogged;

                try {
                    // Exceptions raised while the coroutine steps reach the callback. Exceptions
                    // thrown by Invoke itself are caught below. Both paths fail the test.
                    couroutine = Coroutine.StartCoroutine((System.Collections.IEnumerator)MethodInfo.Invoke(null, null), (sender, args) => 
                    {
                        ExceptionHandler(args.Exception);
                    });
                }
                catch(Exception exception)
                {
                    ExceptionHandler(exception);
                }
            }
        }
        /// <summary>
        /// Performs one step of the test.
        /// </summary>
        public void Run()
        {
            try
            {
                if (this.Type == TestType.FunctionalTest)
                {
                    // Each Run call advances the coroutine by one step.
                    couroutine.Run();
                    if (couroutine.IsFinished && !IsFinished)
                    {
                        Success("Success.");
                    }
                    // Releases the coroutine once the test has ended, whether it succeeded or a
                    // log during the step failed it.
                    if (IsFinished)
                    {
                        couroutine = null;
                    }
                }
                else if (this.Type == TestType.UnitTest)
                {
                    Cyrotor.Debug.HighPerformanceCounter counter = new Cyrotor.Debug.HighPerformanceCounter();

                    counter.Start();
                    MethodInfo.Invoke(null, null);
                    counter.Stop();

                    // The reported duration has three decimals; a Duration of 0.0125 prints
                    // "12.500".
                    Success("Success. (duration: {0} ms)", (counter.Duration * 1000.0).ToString("0.000"));
                }
                else
                {
                    Fail("Unknown type of test {0}", this.Type);
                }

            }
            catch(Exception exception)
            {
                this.ExceptionHandler(exception);
            }
        }
        /// <summary>
        /// Called in case of a diagnostics output occured during a functional test.
        /// Failed the test in case of an error or exception.
        /// </summary>
        /// <param name="message"></param>
        private void OnDiagnosticsMessageLogged(Cyrotor.Diagnostics.LogMessage message)
        {
            // Only errors, exceptions and asserts fail the test, and each one is kept in
            // ErrorMessages. Other log types are ignored.
            if (message.LogType == LogType.Error)
            {
                this.importantMessages.Add(message);
                Fail("An error has been logged during the execution of the test ({0}).", message.Message);
            }
            else if (message.LogType == LogType.Exception)
            {
                this.importantMessages.Add(message);
                Fail("An exception has been logged during the execution of the test ({0}).", message.Message);
            }
            else if (message.LogType == LogType.Assert)
            {
                this.importantMessages.Add(message);
                Fail("An assert has been logged during the execution of the test ({0}).", message.Message);
            }
        }
        /// <summary>
        /// Method called in case of an exception during test execution.
        /// </summary>
        /// <param name="exception"></param>
        private void ExceptionHandler(Exception exception)
        {
            var assertionException = exception as AssertFailedException;

            if (assertionException != null)
            {
                // An assertion failure reports its own message. Any other exception reports its
                // type name and is logged in full.
                Fail(assertionException.AssertMessage != null ? "{0}" : null, assertionException.AssertMessage);
                return;
            }

            Fail("An unhandled exception occurred during unit test execution ({0}).", exception.GetType().Name);
            Diagnostics.LogException(exception);
        }
        /// <summary>
        /// Method called when the result is final (either success or fail).
        /// This method takes care of the callback stuff after test result has been evaluated.
        /// </summary>
        private void OnTestFinished()
        {
            // Removing a handler that is not attached does nothing, so it is harmless if this runs
            // more than once.
            Diagnostics.MessageLogged -= OnDiagnosticsMessageLogged;

            if(resultFilePath != null)
            {
                // File.CreateText overwrites the file, so it always holds the latest outcome.
                using(StreamWriter resultFile = File.CreateText(resultFilePath))
                {
                    // Writes the public properties plus ErrorMessages, with enum properties as
                    // names. IsFinished is left out.
                    string result = JsonConvert.SerializeObject (this, Formatting.Indented);
                    resultFile.Write(result);
                }
            }

            Jenkins.SetVariable("TestResult", this.State.ToString());
        }
        #endregion
    }
}
