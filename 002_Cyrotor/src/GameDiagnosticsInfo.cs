/*
 * Immutable value holding a turn number, a checksum string and a DumpingMethod, all set once by
 * the constructor.
 */
using Cyrotor.Unity.Game;

public struct GameDiagnosticsInfo
{
  public readonly int Turn;
  public readonly string Checksum;
  public readonly DumpingMethod DumpingMethod;

  public GameDiagnosticsInfo(int turn, string checksum, DumpingMethod dumpingMethod)
  {
    Turn = turn;
    Checksum = checksum;
    DumpingMethod = dumpingMethod;
  }
}
