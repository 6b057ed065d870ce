/*
 * Marks a property as bound to a command-line tag, with Type defaulting to Single. A property may
 * carry several of these, one per tag, and Tag is stored without checks, so null is accepted.
 */
using System;

namespace Cyrotor.Unity.Framework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class CommandLineArgumentAttribute : Attribute
    {
        public CommandLineArgumentAttribute(string tag, CommandLineArgumentType type = CommandLineArgumentType.Single)
        {
            this.Tag = tag;
            this.Type = type;
        }

        public string Tag
        {
            get;
            set;
        }

        public CommandLineArgumentType Type
        {
            get;
            set;
        }
    }
}
