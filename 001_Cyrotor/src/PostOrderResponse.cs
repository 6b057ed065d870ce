/// <summary>
/// Undefined is 0, the default for an unset response. The names after a member's own are those
/// its readers use for the same answer.
/// </summary>
public enum PostOrderResponse
{
	Undefined,
	None = Undefined,
	Success = Undefined,
	Processed,
	AuthenticationHasFailed,
	PreprocessHasFailed,
	PreprocessingFailure = PreprocessHasFailed,
	Blocked,
	IllegalRequest = Blocked,
	Rejected,
	OrderPolicyRejected = Rejected,
	Exception,
	Ends,
	Abort,
	Pending,
	Wait
}
