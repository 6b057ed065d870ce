namespace Cyrotor.Unity.Options
{
    using System;

    /// <summary>
    /// Specifies that the option is accompagned by a method to test its constraints.
    /// </summary>
    /// <remarks>
    /// If no checkMethod is specified "Bob" will be tested with method "CheckBob()"
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OptionTypeConstrained : Attribute
    {
        /// <summary>
        /// name of your instance method to test constraints.
        /// </summary>
        public string CheckMethod    { get; private set; }

        /// <summary>
        /// Instanciates a new <see cref="OptionTypeConstrained"/> attribute instance.
        /// </summary>
        /// <param name="checkMethod">name of your instance method to test constraints.</param>
        public OptionTypeConstrained(string checkMethod = "")
        {
            // An empty string makes Option fall back to a method named "Check" plus the property
            // name. That method is looked up on the provider instance, public or not.
            CheckMethod = checkMethod;
        }
    }
}
