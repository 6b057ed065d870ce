/// <summary>
/// Binds one value together with its value range and position range in a single call.
/// </summary>
public interface IGraphAxisMark
{
    void Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition);
}
