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

		// Other names the callers use. Their elements are mostly of abstract types or interfaces, so
		// each writes the element's type name, and an element reads back as the type it was written.
		Polymorphic = SerializeTypeName,
		DoNotSerializeIfNull = SerializeTypeName,
		Polymorphism = SerializeTypeName,
		AllowDynamicType = SerializeTypeName,
		Dynamic = SerializeTypeName,
		RequireDeclaringType = SerializeTypeName,
		Weak = SerializeTypeName,
		REF = SerializeTypeName,
		IsReference = SerializeTypeName,
		Factoried = SerializeTypeName,
		Object = SerializeTypeName,
		Auto = SerializeTypeName,
		Mandatory = SerializeTypeName,
		Required = SerializeTypeName,
		NotNull = SerializeTypeName,
		NotNullable = SerializeTypeName,
		AllowNull = SerializeTypeName,
		NullElement = SerializeTypeName,
		Optional = SerializeTypeName,
		StopOnFailure = SerializeTypeName,
		IgnoreWriteContent = SerializeTypeName,
		StoreOnlyOnSessionSaving = SerializeTypeName,
		Collapse = SerializeTypeName,
		Compress = SerializeTypeName,
		Aggregate = SerializeTypeName,
		ArrayOfAggregate = SerializeTypeName,
		Serializable = SerializeTypeName,
		SerializeValueAsReferences = SerializeTypeName,
		FillExisting = AppendContent | SerializeTypeName,
	}
}
