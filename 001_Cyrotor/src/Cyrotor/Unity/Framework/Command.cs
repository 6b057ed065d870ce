/*
 * A named command with optional help text. The constructors reject a null or empty name with
 * ArgumentException and default Help to an empty string. A default(Command) still has a null Name,
 * which CommandDescriptor refuses.
 */
namespace Cyrotor.Unity.Framework
{
    public struct Command
    {
        public Command(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("name");
            }

            this.Name = name;
            this.Help = string.Empty;
        }

        public Command(string name, string help)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("name");
            }

            this.Name = name;
            this.Help = help;
        }

        public string Name;

        public string Help;
    }
}
