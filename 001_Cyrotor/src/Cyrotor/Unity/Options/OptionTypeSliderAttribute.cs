namespace Cyrotor.Unity.Options
{
    public class OptionTypeSliderAttribute : OptionTypeAttribute
    {
        public OptionTypeSliderAttribute(string name)
            : base(name)
        {
            // Default value for the increment is 0.1
            this.MinValue = 0f;
            // By default the slider ranges from 0 to 1 in steps of 0.1, which gives 11 positions.
            this.MaxValue = 1f;
            this.Increment = 0.1f;

            // Show decimals by default
            this.HideDecimals = false;
        }

        /// <summary>
        /// Gets or sets whether decimal should be displayed or not.
        /// </summary>
        public bool HideDecimals { get; set; }
        
        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public float MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public float MinValue { get; set; }
        
        /// <summary>
        /// Gets or sets the increment value.
        /// </summary>
        /// <remarks>
        /// This is not supported by all client versions.
        /// </remarks>
        public float Increment { get; set;}
    }
}
