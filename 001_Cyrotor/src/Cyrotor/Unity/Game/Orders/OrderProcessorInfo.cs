/*
 * Binds an order to handler methods on a target object found by reflection. Initialize builds two
 * method names from the attribute's OrderName, with Preprocessor or Processor appended, each
 * taking one parameter of the attribute's OrderType, and caches whichever of them exist.
 * Preprocess and Process then invoke these on Target; when a method is absent, Preprocess returns
 * true and Process yields nothing. Initialize must run before either call.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Cyrotor.Unity.Game.Orders
{
	public class OrderProcessorInfo
	{
        #region Fields

        private MethodInfo preprocessorMethodInfo;

        private MethodInfo processorMethodInfo;

        #endregion Fields

        #region Properties

        public object Target { get; private set; }

        #endregion Properties

        #region Public Methods and Operators

        public bool Initialize(object target, OrderProcessorAttribute attribute)
        {
            this.Target = target;
            // Only methods with exactly one parameter of this type are found; other overloads are
            // ignored.
            var argumentsType = new[] { attribute.OrderType };
            // For an OrderName of Move this looks for MovePreprocessor and MoveProcessor.
            var preprocessorMethodName = attribute.OrderName + "Preprocessor";
            var processorMethodName = attribute.OrderName + "Processor";

            this.preprocessorMethodInfo = this.GetMethod(this.Target.GetType(), preprocessorMethodName, argumentsType);
            this.processorMethodInfo = this.GetMethod(this.Target.GetType(), processorMethodName, argumentsType);

            if (this.preprocessorMethodInfo == null && this.processorMethodInfo == null)
            {
                Diagnostics.LogError("Neither the preprocessor nor the processor methods (for the order '{0}') have been found in the agency of type '{1}'.", attribute.OrderName, target.GetType());
            }

            // Succeeds when at least one of the two methods was found.
            return (this.preprocessorMethodInfo != null || this.processorMethodInfo != null);
        }

        public bool Preprocess(Order order)
        {
            if (this.preprocessorMethodInfo == null)
            {
                return true;
            }

            // The preprocessor must return bool, which is unboxed here; an exception thrown inside
            // it arrives wrapped in TargetInvocationException.
            return (bool)this.preprocessorMethodInfo.Invoke(this.Target, new object[] { order });
        }

        public IEnumerator Process(Order order)
        {
            if (this.processorMethodInfo != null)
            {
                // Yields the processor's return value once, so a processor returning an
                // IEnumerator can be run by the caller as a nested coroutine.
                yield return this.processorMethodInfo.Invoke(this.Target, new object[] { order });
            }

            yield break;
        }

        #endregion Public Methods and Operators

        #region Methods

        private MethodInfo GetMethod(Type type, string methodName, Type[] argumentsType)
        {
            MethodInfo methodInfo = null;

            do
            {
                // Only non-public instance methods are searched, so public handlers are never
                // found; each pass checks a single type.
                methodInfo = type.GetMethod(
                    methodName, (BindingFlags.NonPublic | BindingFlags.Instance), null, argumentsType, null);

                // The manual walk is needed because GetMethod on a derived type does not return
                // private methods declared in its base classes. The loop ends once the next type
                // has no base, so object itself is never searched.
                type = type.BaseType;
            }
            while (methodInfo == null && type.BaseType != null);

            return methodInfo;
        }

        #endregion Methods
    }
}
