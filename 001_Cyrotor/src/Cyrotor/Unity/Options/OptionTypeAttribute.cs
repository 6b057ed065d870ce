namespace Cyrotor.Unity.Options
{
    using System;

    /// <summary>
    /// Only one option attribute is allowed per property. Option reads only the first one it finds,
    /// so a subclass defines how the option is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public abstract class OptionTypeAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <remarks>
        /// Client applications can use this value to list a category name instead
        /// of a category identifier in order to group options by type.
        /// </remarks>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets a default text or value.
        /// </summary>
        /// <remarks>
        /// Client applications can use this value to set a default value.
        /// </remarks>
        public object Default { get; set; }

        /// <summary>
        /// Gets a value indicating that no option value will be set
        /// until <see cref="Option.Commit()"/> is called.
        /// </summary>
        public bool Latent { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <remarks>
        /// Options can be sorted with this number.
        /// </remarks>
        public int Priority { get; set; }

        /// <summary>
        /// Gets the name of the option.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionTypeAttribute"/> class.
        /// </summary>
        /// <param name="name"></param>
        public OptionTypeAttribute(string name)
        {
            // Name is fixed at construction. Category, Default, Latent and Priority are set as
            // named arguments. Priority defaults to 0, so unsorted options tie.
            this.Name = name;
        }
    }
}
