/// <summary>
/// Reads and writes a float local manpower stock, and reads its maximum.
/// </summary>
public interface ILocalManpowerHolder
{
	float GetLocalManpowerStock();

	float GetMaximumLocalManpower();

	void SetLocalManpowerStock(float localManpower);
}
