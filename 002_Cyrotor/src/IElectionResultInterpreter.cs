/// <summary>
/// Validates an election result into a result code and parses it, with an overwrite flag.
/// </summary>
public interface IElectionResultInterpreter
{
	Senate.ElectionResultCode IsElectionResultValid(ElectionResult electionResult);
	void ParseElectionResult(ElectionResult electionResult, bool overwrite);
}
