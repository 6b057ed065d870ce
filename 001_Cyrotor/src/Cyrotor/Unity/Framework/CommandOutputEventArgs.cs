/*
 * Event data for CommandManager's Output event, carrying the command that ran and its text output.
 */
using System;


namespace Cyrotor.Unity.Framework
{
	public class CommandOutputEventArgs : EventArgs
	{
		public CommandOutputEventArgs(Command command, string output)
		{
            this.Command = command;
			this.Output = output;
		}



        public Command Command
		{
			get;
			private set;
		}

		public string Output
		{
			get;
			private set;
		}
	}
}
