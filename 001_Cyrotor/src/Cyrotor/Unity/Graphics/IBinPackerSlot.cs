namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// A rectangle that the bin packer places: it reads the size and hands back the position.
	/// </summary>
	public interface IBinPackerSlot
	{
		uint Width { get; }

		uint Height { get; }

		void SetPosition(uint left, uint top);
	}
}
