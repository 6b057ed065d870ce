/*
 * Binds a Command to the function that carries it out, which takes the argument strings and
 * returns a result string. The constructors throw when the command name is empty, as it is for a
 * default Command, or when the function is null. Alias marks the entry as an alternate name and
 * can still be changed afterwards.
 */
using System;

namespace Cyrotor.Unity.Framework
{
    public class CommandDescriptor
    {
        public CommandDescriptor(Command command, Func<string[], string> function)
        {
            if (string.IsNullOrEmpty(command.Name))
            {
                throw new ArgumentException("command.Name");
            }

            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            this.Command = command;
            this.Function = function;
        }

        public CommandDescriptor(Command command, Func<string[], string> function, bool alias)
            : this(command, function)
        {
            this.Alias = alias;
        }

        public bool Alias { get; set; }

        public Command Command { get; private set; }

        public Func<string[], string> Function { get; private set; }
    }
}
