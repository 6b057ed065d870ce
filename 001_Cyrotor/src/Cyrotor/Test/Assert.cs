using System;

namespace Cyrotor.Test
{
    /// <summary>
    /// Use the <code>Assert</code> class to test conditions you expect to be true.
    /// If the condition is not true then an exception is thrown.
    /// </summary>
    /// <remarks>
    /// This is similar behavior to the Testing.framework on Mac OS X.
    /// </remarks>
    public static class Assert
    {
        /// <summary>
        /// Checks if both floats <code>expected</code> and <code>actual</code> are equal using the <code>precision</code>.
        /// </summary>
        public static void AreEqual(float expected, float actual, float precision)
        {
            // The tolerance is inclusive: AreEqual(1.0f, 1.05f, 0.1f) passes. A NaN on either side
            // always fails, because the comparison is false.
            InternalAssert(System.Math.Abs(actual - expected) <= precision, "Assert equals failed! Expected result {0}, actual result {1}.", expected, actual);
        }

        public static void AreEqual(string expected, string actual, StringComparison comparisonType)
        {
            // Two nulls count as equal. When only one side is null, the assertion fails.
            if (expected == null && actual == null)
            {
                return;
            }

            // Nulls are printed as "<null>" in the failure message.
            InternalAssert(actual != null && actual.Equals(expected, comparisonType), "Assert equals failed! Expected result \"{0}\", actual result \"{1}\".", expected ?? "<null>", actual ?? "<null>");
        }

        public static void AreEqual(object expected, object actual)
        {
            if (expected == null && actual == null)
            {
                return;
            }

            // The actual value's Equals decides. A boxed int 1 does not equal a boxed long 1,
            // because the types differ.
            InternalAssert(actual != null && actual.Equals(expected), "Assert equals failed! Expected result \"{0}\", actual result \"{1}\".", expected != null ? expected.ToString() : "<null>", actual != null ? actual.ToString() : "<null>");
        }

        /// <summary>
        /// Fail with message
        /// <code>Cyrotor.Test.AssertFailedException</code> is thrown.
        /// </summary>
        public static void Fail(string message, params object[] parameters)
        {
            // The message is used as a format string, so literal braces must be doubled or
            // string.Format throws.
            InternalAssert(false, "Assert failed! " + message, parameters);
        }

        /// <summary>
        /// Checks if <code>condition</code> is valid.
        /// If the condition is not validity, <code>Cyrotor.Test.AssertFailedException</code> is thrown.
        /// </summary>
        /// <param name="condition">The condition you expect to be true.</param>
        public static void IsTrue(bool condition)
        {
            InternalAssert(condition, "Assert failed! The condition must be true.");
        }

        /// <summary>
        /// Checks if <code>condition</code> is valid.
        /// If the condition is not valid, then <code>Cyrotor.Test.AssertFailedException</code> is thrown.
        /// </summary>
		/// <param name="condition">The condition you expect to be true.</param>
        public static void IsTrue(bool condition, string message, params object[] parameters)
        {
            InternalAssert(condition, "Assert failed! " + message, parameters);
        }

        public static void IsFalse(bool condition)
        {
            InternalAssert(!condition, "Assert failed! The condition must be false.");
        }

        public static void IsFalse(bool condition, string message, params object[] parameters)
        {
            InternalAssert(!condition, "Assert failed! " + message, parameters);
        }

        public static void IsNull(object value)
        {
            InternalAssert(value == null, "Assert failed! The object must be null");
        }
        
        public static void IsNull(object value, string message, params object[] parameters)
        {
            InternalAssert(value == null, "Assert failed! " + message, parameters);
        }
        
        public static void IsNotNull(object value)
        {
            InternalAssert(value != null, "Assert failed! The object must not be null");
        }
        
        public static void IsNotNull(object value, string message, params object[] parameters)
        {
            InternalAssert(value != null, "Assert failed! " + message, parameters);
        }

        private static void InternalAssert(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                // Every failed check ends here. TestResult recognises this exception type and
                // reports its AssertMessage.
                throw new AssertFailedException(string.Format(message, args));
            }
        }
    }
}
