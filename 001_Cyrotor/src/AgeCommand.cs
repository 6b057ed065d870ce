/// <summary>
/// The age renderer draw comand, unbiased and containing reference to the assets to be rendnerer.
/// </summary>
public struct AgeCommand
{
    /// <summary>
    /// draw, pop, push command.
    /// </summary>
    public CommandType Type;

    /// <summary>
    /// rendering layerIndex
    /// </summary>
    public uint LayerIndex;

    /// <summary>
    /// id to the rendering data
    /// </summary>
    public AgeRenderDataId RenderDataId;

    /// <summary>
    /// commad types for drawing
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// Zero value, so a default-constructed command is Unknown rather than Draw.
        /// </summary>
        Unknown = 0,
        Draw = 1,
        Push = 2,
        Pop = 3
    };

    /// <summary>
    /// constructor for a new Age render command
    /// </summary>
    /// <param name="commandType">set the command type</param>
    /// <param name="renderDataId">set the command render id</param>
    public AgeCommand(CommandType commandType, AgeRenderDataId renderDataId, uint layerIndex)
    {
        Type = commandType;
        RenderDataId = renderDataId;
        LayerIndex = layerIndex;
    }

    /// <summary>
    /// LayerIndex is ignored here, so the same command on two layers compares equal; GetHashCode
    /// follows the same rule.
    /// </summary>
    public static bool operator==(AgeCommand a, AgeCommand b)
    {
        return a.Type == b.Type && a.RenderDataId == b.RenderDataId;
    }

    public static bool operator!=(AgeCommand a, AgeCommand b)
    {
        return !(a == b);
    }
    public override string ToString()
    {
        // Only the render data id is printed; the type and layer do not appear.
        return string.Format("Age Command: {0}", RenderDataId);
    }

    public override bool Equals(object obj)
    {
        return obj is AgeCommand && this == (AgeCommand)obj;
    }
    public override int GetHashCode()
    {
        return Type.GetHashCode() ^ RenderDataId.GetHashCode();
    }
}
