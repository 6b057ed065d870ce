namespace Cyrotor.Unity.Framework
{
	using System.Text;

	/// <summary>
	/// State that can be dumped, as indented text for reading and as bytes for checksums.
	/// </summary>
	public interface IDumpable
	{
		void DumpAsText(StringBuilder content, string indent);

		byte[] DumpAsBytes();
	}
}
