namespace Cyrotor.Unity.Framework
{
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// What <see cref="Databases"/> does with a database whose element type it knows only at run time.
	/// </summary>
	public interface IDatabaseControl
	{
		byte[] ComputeHash();

		bool LoadFile(string path, XmlAttributeOverride[] overrides, XmlExtraType[] extraTypes);

		void RollbackTo(int revision);
	}
}
