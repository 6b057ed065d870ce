namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// The error codes that managers and ancillaries record with SetLastError (0: no error).
	/// </summary>
	public static class Error
	{
		public const int None = 0;

		public const int Success = 0;

		public const int InvalidCast = 1;

		public const int ExceptionOccured = 2;
	}
}
