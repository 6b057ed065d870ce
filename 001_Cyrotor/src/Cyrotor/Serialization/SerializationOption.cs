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

		// Other names the callers use. Those that ask for the element's type to be written, so that it
		// reads back as the type it was written with, are SerializeTypeName; FillExisting reads into the
		// entries already there, as AppendContent does.
		Polymorphic = SerializeTypeName,
		Polymorphism = SerializeTypeName,
		AllowDynamicType = SerializeTypeName,
		Dynamic = SerializeTypeName,
		Factoried = SerializeTypeName,
		RequireDeclaringType = SerializeTypeName,
		Object = SerializeTypeName,
		FillExisting = AppendContent,
		Auto = Default,

		// An Optional element that the data lacks leaves the value as it is on read. The other flags
		// are left to the caller: every other element is read as mandatory and a null one is written
		// as such, elements are written whole (not as references, collapsed or compressed), and a
		// failure stops the serialization.
		Optional = 64,
		Mandatory = 32,
		Required = Mandatory,
		NotNull = 128,
		NotNullable = NotNull,
		AllowNull = 256,
		NullElement = AllowNull,
		DoNotSerializeIfNull = 512,
		StopOnFailure = 1024,
		IgnoreWriteContent = 2048,
		StoreOnlyOnSessionSaving = 4096,
		Collapse = 8192,
		Compress = 16384,
		Aggregate = 32768,
		ArrayOfAggregate = Aggregate,
		IsReference = 65536,
		REF = IsReference,
		SerializeValueAsReferences = IsReference,
		Weak = IsReference,
		Serializable = 131072,
	}
}
