namespace Cyrotor.Unity.Options
{
    using Cyrotor.Unity.Framework;

    public class OptionTypeTextfieldAttribute : OptionTypeAttribute
    {
        public OptionTypeTextfieldAttribute(string name)
            : base(name)
        {
            this.MaxLength = -1;// Defaults to 'unlimited' in Unity
            this.ValidChars = null;// Defaults to no special limitation
        }

        /// <summary>
        /// A value of -1 means no length limit. A null ValidChars means any character is accepted.
        /// </summary>
        public int MaxLength { get; set; }
        
        public string ValidChars { get; set; }
    }
}
