namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// An element of a datatable: read from XML, finished by PostDeserialization, then keyed by its Name.
	/// </summary>
	public interface IDatatableElement
	{
		StaticString Name { get; }

		void PostDeserialization();
	}
}
