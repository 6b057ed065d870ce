namespace Cyrotor.Unity.Options
{
	using System;

	/// <summary>
	/// What an option's check method answers. The options screen shows a valid option as editable,
	/// hides a NotVisible one and shows any other result disabled. Synonyms share one value.
	/// </summary>
	[Flags]
	public enum OptionTypeConstrainedResult
	{
		Ok = 0,
		OK = Ok,
		Valid = Ok,
		Success = Ok,
		NoError = Ok,
		Nothing = Ok,
		Editable = Ok,
		Error = 1,
		KO = Error,
		Invalid = Error,
		Disable = Error,
		Visible = 2,
		NotVisible = 4,
		WarningOwnOption = 8,
		WarningOtherOption = 16,
		ActivableNotOwned = 32,
		MinusInfinity = int.MinValue,
	}
}
