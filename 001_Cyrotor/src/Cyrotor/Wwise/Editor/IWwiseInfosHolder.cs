namespace Cyrotor.Wwise.Editor
{
	/// <summary>
	/// A component that names a Wwise object (bank, event, state or switch): the editor hands it
	/// the object's name, id and group id.
	/// </summary>
	public interface IWwiseInfosHolder
	{
		void SetInfo(string objectName, int objectID, int groupID);
	}
}
