/*
 * Fills a CommandLineArguments object from raw program arguments using reflection. Interpret first
 * rebuilds a static tag table from the CommandLineArgumentAttribute on each public property of the
 * object's runtime type, keyed by lower-cased tag. It then walks the arguments, matching each one,
 * or the part before '=', against that table without regard to case. Single tags set their
 * property to true, short key-value tags take the next argument as the value, and long key-value
 * tags take the text after '='. The table is shared static state, rebuilt on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace Cyrotor.Unity.Framework
{
	public class CommandLineArgumentsParser
	{
		private class ArgumentDescriptor
		{
			public string Tag
			{
				get;
				private set;
			}

			public CommandLineArgumentType Type
			{
				get;
				private set;
			}


			public string PropertyName
			{
				get;
				private set;
			}

			public Type PropertyType
			{
				get;
				private set;
			}


			public ArgumentDescriptor(string tag, CommandLineArgumentType type, string propertyName, Type propertyType)
			{
				Tag = tag;
				Type = type;
				PropertyName = propertyName;
				PropertyType = propertyType;
			}
		}

		/// <summary>
		/// Maps a lower-cased tag to its descriptor; it stays null when no property carries the
		/// attribute, and each registration pass resets it to null first.
		/// </summary>
		private static Dictionary<string, ArgumentDescriptor> argumentDescriptors;


		public static void Interpret(string[] args, ref CommandLineArguments result)
		{
			// Registration runs before the null check on args, so the table always matches the
			// type of the object passed in.
			RegisterArgumentDescriptors(result);

			if (args == null)
			{
				return;
			}

			if (argumentDescriptors == null)
			{
				return;
			}

			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					string tag = args[i];

					// For "name=value" the lookup tag is "name"; it is lower-cased before the
					// lookup, so matching ignores case.
					if (tag.Contains("="))
					{
						tag = tag.Split('=')[0];
					}

					ArgumentDescriptor argumentDescriptor;
					// Arguments that match no registered tag, including values not consumed by a
					// tag, are skipped silently.
					if (!argumentDescriptors.TryGetValue(tag.ToLower(), out argumentDescriptor))
					{
						continue;
					}

					switch (argumentDescriptor.Type)
					{
					case CommandLineArgumentType.Single:
						// A Single tag sets the property to the boolean true.
						result.GetType().GetProperty(argumentDescriptor.PropertyName).SetValue(result, true, null);
						break;
					case CommandLineArgumentType.ShortKeyValue:
						// A short key-value tag in last position has no value to read, so parsing
						// stops with an exception.
						if (i + 1 >= args.Length)
						{
							throw new ArgumentOutOfRangeException();
						}

						// Converts the text to the property's type, for example "80" into 80 for
						// an int property; unconvertible text throws.
						object value = Convert.ChangeType(args[i + 1], argumentDescriptor.PropertyType);

						result.GetType().GetProperty(argumentDescriptor.PropertyName).SetValue(result, value, null);
						// Skips the value just consumed so it is not read as a tag.
						i++;
						break;
					case CommandLineArgumentType.LongKeyValue:
						if (!args[i].Contains("="))
						{
							throw new FormatException("Argument must contains a '='.");
						}

						// Split('=')[1] keeps only the text between the first and second '=', so
						// "key=a=b" yields "a".
						object convertedValue = Convert.ChangeType(args[i].Split('=')[1], argumentDescriptor.PropertyType);

						result.GetType().GetProperty(argumentDescriptor.PropertyName).SetValue(result, convertedValue, null);
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
			}
			catch (Exception)
			{
				// The exception is rethrown unchanged; properties set before the failing argument
				// keep their new values.
				throw;
			}
		}

		private static void RegisterArgumentDescriptors(CommandLineArguments result)
		{
			argumentDescriptors = null;

			Type type = result.GetType();
			PropertyInfo[] properties = type.GetProperties();

			for (int i = 0; i < properties.Length; i++)
			{
				object[] customAttributes = properties[i].GetCustomAttributes(typeof(CommandLineArgumentAttribute), true);

				for (int j = 0; j < customAttributes.Length; j++)
				{
					CommandLineArgumentAttribute commandLineArgumentAttribute = customAttributes[j] as CommandLineArgumentAttribute;
					if (commandLineArgumentAttribute != null)
					{
						// Tags are lower-cased here to match the lower-cased lookup in Interpret.
						RegisterArgumentDescriptor(new ArgumentDescriptor(commandLineArgumentAttribute.Tag.ToLower(), commandLineArgumentAttribute.Type, properties[i].Name, properties[i].PropertyType));
					}
				}
			}
		}

		private static void RegisterArgumentDescriptor(ArgumentDescriptor argumentDescriptor)
		{
			if (argumentDescriptors == null)
			{
				argumentDescriptors = new Dictionary<string, ArgumentDescriptor>();
			}

			// Dictionary.Add throws when two properties share a tag after lower-casing.
			argumentDescriptors.Add(argumentDescriptor.Tag, argumentDescriptor);
		}
	}
}
