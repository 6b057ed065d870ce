namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// How a command line argument gives its value (see <see cref="CommandLineArgumentsParser"/>).
	/// </summary>
	public enum CommandLineArgumentType
	{
		/// <summary>A flag: the tag alone sets its bool property.</summary>
		Single,

		/// <summary>The tag, then the value as the next argument ("-s 42").</summary>
		ShortKeyValue,

		/// <summary>The tag and its value in one argument ("--galaxy-seed=42").</summary>
		LongKeyValue,

		/// <summary>The name the game's arguments give to a value that follows its tag.</summary>
		Singleton = ShortKeyValue,

		/// <summary>The name the game's arguments give to a value written after '='.</summary>
		Required = LongKeyValue,
	}
}
