using System;

namespace Cyrotor.Serialization
{
	/// <summary>
	/// These are flags: combine them with |. For example, SerializeTypeName | CData = 3, and
	/// Default (0) sets none.
	/// </summary>
	[Flags]
	public enum SerializationOption : int
	{
		Default = 0,
		SerializeTypeName = 1,
		CData = 2,
		AppendContent = 4,
		DontInstantiateElements = 8,
		IgnoreWhenInstantiationFail = 16,
	}
}
