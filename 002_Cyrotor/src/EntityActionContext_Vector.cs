/*
 * Context holding a Unity Vector3, stored in binary as three floats in x, y, z order. No XML hooks
 * are overridden, so it is not stored in XML.
 */
using System.IO;
using UnityEngine;

public class EntityActionContext_Vector : EntityActionContext
{
	public EntityActionContext_Vector()
	{
	}

	public EntityActionContext_Vector(Vector3 vector)
	{
		this.Vector = vector;
	}

	public Vector3 Vector { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Vector.x);
		writer.Write(this.Vector.y);
		writer.Write(this.Vector.z);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// The locals are read one by one in the order Serialize writes them.
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		float z = reader.ReadSingle();
		this.Vector = new Vector3(x, y, z);
	}
}
