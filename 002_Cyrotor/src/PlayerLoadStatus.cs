/// <summary>
/// Holds the title and status labels of one player's load-status line.
/// </summary>
public class PlayerLoadStatus : GuiBehaviour
{
    public AgePrimitiveLabel PlayerTitle;

    public AgePrimitiveLabel PlayerStatus;
}
