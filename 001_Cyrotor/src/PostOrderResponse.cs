/// <summary>
/// Undefined is 0, the default for an unset response.
/// </summary>
public enum PostOrderResponse
{
	Undefined,
	Processed,
	AuthenticationHasFailed,
	PreprocessHasFailed,
	Blocked,
	Rejected
}
