namespace Cyrotor.Unity.Options
{
    public class OptionTypeToggleAttribute : OptionTypeAttribute
    {
        /// <summary>
        /// Toggles that share the same Group name belong to one group.
        /// </summary>
        public OptionTypeToggleAttribute(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets or sets the group of the toggle button.
        /// </summary>
        public string Group { get; set; }
    }
}
