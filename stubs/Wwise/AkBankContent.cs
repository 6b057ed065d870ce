namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// StructureOnly is 0, so a field that was never set reads as structure only, not All.
	/// </summary>
	public enum AkBankContent : int
	{
		AkBankContent_StructureOnly = 0,
		AkBankContent_All = 1,
	}
}
