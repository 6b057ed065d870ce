/// <summary>
/// Holds interpolation state: an enable flag, a speed, a start time, and From and To endpoints.
/// </summary>
public struct LerpInfo<T>
{
	public bool Enabled;
	public float Speed;
	public float StartTime;
	public T From;
	public T To;
}
