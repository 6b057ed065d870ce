/*
 * Keeps a registry of named console commands and runs them from a text line or an argument array.
 * BindServices creates the tokenizing regex and publishes the instance as ICommandService, so
 * Execute(string) depends on BindServices having run. Each name is stored under its exact text
 * and, when it differs, under a lower-cased entry flagged as an alias, which Commands hides.
 * Execute looks up the first token, calls the stored delegate with the whole token array and
 * raises Output when the delegate returns non-empty text.
 */
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace Cyrotor.Unity.Framework
{
	public class CommandManager : Manager, ICommandService
	{
		/// <summary>
		/// Keyed by command name or alias; each descriptor holds the Command, its delegate and
		/// whether the entry is an alias.
		/// </summary>
		private Dictionary<string, CommandDescriptor> commands = new Dictionary<string, CommandDescriptor>();
		private Regex parser;
		/// <summary>
		/// When false, Execute retries a missed lookup with the lower-cased first token, which
		/// works because registration adds lower-cased entries.
		/// </summary>
		public bool MatchCase = true;



		public CommandManager()
		{
		}

		public event EventHandler<CommandOutputEventArgs> Output;

		/// <summary>
		/// Lazily yields only entries not flagged as aliases, so the lower-cased copies and
		/// registered aliases are not listed.
		/// </summary>
		public IEnumerable<Command> Commands
		{
			get
			{
				foreach (KeyValuePair<string, CommandDescriptor> pair in commands)
				{
					CommandDescriptor commandDescriptor = pair.Value;
					if (!commandDescriptor.Alias)
					{
						yield return commandDescriptor.Command;
					}
				}
			}
		}


		public override IEnumerator BindServices()
		{
			yield return base.BindServices();

			// The parser will regard each matches not enclosed in double-quotes ""
			// as word boundaries. Then when calling AddCommand, any additionnal
			// double-quote will be removed from results.
			this.parser = new Regex(@"\""[^\""]*\""|\S+");
			Services.AddService<ICommandService>(this);
		}

		public bool Execute(string commandLine)
		{
			if (string.IsNullOrEmpty(commandLine))
			{
				return false; // We didnt match because there is no command to execute.
			}

			var matches = this.parser.Matches(commandLine);
			// Example: say "hello world" now gives the tokens say, hello world and now. An
			// unclosed quote such as "abc has no closing match, so \S+ takes it with its quote
			// kept.
			var commandLineElements = matches.Cast<Match>().Select(match => match.Value).Select(match => (match.Length >= 2 && (match.StartsWith("\"") && match.EndsWith("\""))) ? match.Substring(1, match.Length - 2) : match).ToArray();

			return this.Execute(commandLineElements);
		}

		public bool Execute(params string[] commandLineArgs)
		{
			if (commandLineArgs == null)
			{
				throw new ArgumentNullException("commandLineArgs");
			}
			if (commandLineArgs.Length == 0)
			{
				return false;
			}

			// Look for a descriptor matching the command name
			CommandDescriptor commandDescriptor;
			// The exact, case-sensitive name is always tried first.
			if (!this.commands.TryGetValue(commandLineArgs[0], out commandDescriptor))
			{
				// Look up in all lower case if command not found.
				if (!this.MatchCase)
				{
					string thisLower = commandLineArgs[0].ToLowerInvariant();
					// A second lookup is skipped when the token is already lower case, since it
					// would repeat the failed one.
					if (thisLower != commandLineArgs[0])
					{
						this.commands.TryGetValue(thisLower, out commandDescriptor);
					}
				}
			}

			if (commandDescriptor != null)
			{
				try
				{
					// The delegate receives the full array, with the command name at index 0.
					string output = commandDescriptor.Function(commandLineArgs);
					// A null result counts as failure and returns false; an empty string counts as
					// success with nothing to publish.
					if (output != null)
					{
						if (output.Length > 0)
						{
							this.OnOutput(new CommandOutputEventArgs(commandDescriptor.Command, output));
						}
						return true;
					}
				}
				catch (Exception e)
				{
					// Exceptions from the delegate are logged and reported as a false result.
					Diagnostics.LogError("Exception caught while executing command (name: '{0}'): {1}", commandDescriptor.Command.Name, e);
				}
			}

			return false;
		}

		public bool RegisterAliasForCommand(string commandName, string commandAlias)
		{
			if (string.IsNullOrEmpty(commandName))
			{
				Diagnostics.LogError("Wont register alias for a command with null or empty name.");
				return false;
			}

			if (string.IsNullOrEmpty(commandAlias))
			{
				Diagnostics.LogError("Wont register a null or empty alias.");
				return false;
			}

			if (!this.commands.ContainsKey(commandName))
			{
				Diagnostics.LogError("Wont register alias because there is no command named (name: '{0}').", commandName);
				return false;
			}

			CommandDescriptor commandDescriptor = this.commands[commandName];
			// Dictionary.Add throws if the alias already exists as a key; the alias shares the
			// original Command and delegate.
			this.commands.Add(commandAlias, new CommandDescriptor(commandDescriptor.Command, commandDescriptor.Function, true));

			string commandAliasLower = commandAlias.ToLowerInvariant();
			if (commandAliasLower != commandAlias)
			{
				// The lower-cased alias entry lets lookups with MatchCase off find it.
				this.commands.Add(commandAliasLower, new CommandDescriptor(commandDescriptor.Command, commandDescriptor.Function, true));
			}

			return true;
		}

		public bool RegisterCommand(Command command, Func<string[], string> function)
		{
			if (string.IsNullOrEmpty(command.Name))
			{
				Diagnostics.LogError("Wont register command with null or empty  name.");
				return false;
			}

			// Only the exact name is checked; if its lower-cased form is already a key, the Add
			// below throws.
			if (this.commands.ContainsKey(command.Name))
			{
				Diagnostics.LogError("Wont register command because there is already one having the same name (name: '{0}').", command.Name);
				return false;
			}

			if (function == null)
			{
				Diagnostics.LogError("Wont register command because action delegate is null.");
				return false;
			}

			this.commands.Add(command.Name, new CommandDescriptor(command, function));

			string commandNameLower = command.Name.ToLowerInvariant();
			if (commandNameLower != command.Name)
			{
				this.commands.Add(commandNameLower, new CommandDescriptor(command, function, true));
			}

			return true;
		}

		public void UnregisterCommand(string commandName)
		{
			// Removes the name and its lower-cased entry only; aliases registered through
			// RegisterAliasForCommand remain.
			this.commands.Remove(commandName);

			string commandNameLower = commandName.ToLowerInvariant();
			if (commandNameLower != commandName)
			{
				this.commands.Remove(commandNameLower);
			}
		}


		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Raised by Execute only for non-empty command output.
		/// </summary>
		protected virtual void OnOutput(CommandOutputEventArgs e)
		{
			if (this.Output != null)
			{
				this.Output(this, e);
			}
		}
	}
}
