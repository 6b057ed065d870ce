using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;

public class SerializationManager : Cyrotor.Unity.Serialization.SerializationManager
{
	public SerializationManager()
	{
	}
}
