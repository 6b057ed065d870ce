namespace Cyrotor.Unity.Options
{
    public class OptionTypeDropListAttribute : OptionTypeAttribute
    {
        public OptionTypeDropListAttribute(string name, string items = null)
            : base(name)
        {
            if (!string.IsNullOrEmpty(items))
            {
                // Items are split on Cyrotor.String.Separators. A null or empty string leaves
                // Items null rather than an empty array.
                this.Items = items.Split(Cyrotor.String.Separators);
            }
        }

        /// <summary>
        /// Options for the drop list.
        /// </summary>
        public virtual string[] Items { get; set; }
    }
}
