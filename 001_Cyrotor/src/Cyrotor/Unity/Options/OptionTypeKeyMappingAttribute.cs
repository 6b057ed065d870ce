/*
 * Option attribute for key bindings; it records whether the bound option accepts more than one
 * key, fixed at construction.
 */
namespace Cyrotor.Unity.Options
{
    public class OptionTypeKeyMappingAttribute : OptionTypeAttribute
    {
        public OptionTypeKeyMappingAttribute(string name, bool acceptsMultipleKeys = false)
            : base(name)
        {
            this.AcceptsMultipleKeys = acceptsMultipleKeys;
        }

        public bool AcceptsMultipleKeys { get; private set; }
    }
}
