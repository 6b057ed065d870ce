/*
 * Bundles the flags that steer a pathfinding request with optional stop and validate callbacks for
 * the A* search. Only the flags are persisted, in binary as one int and as a named attribute, so a
 * deserialized value always has null callbacks.
 */
#region Using Clauses

using System;
using System.IO;

using Cyrotor.Extensions;
using Cyrotor.Serialization;

#endregion

// ReSharper disable once CheckNamespace
public struct PathfindingRequestSettings : ISerializable
{
	public PathfindingFlags Flags;
	/// <summary>
	/// Both callbacks exist only at runtime and are never written.
	/// </summary>
	public PathfindingAStar.StopPredicate StopPredicate;
	public PathfindingAStar.ValidatePredicate ValidatePredicate;

	public PathfindingRequestSettings(PathfindingFlags flags = PathfindingFlags.Default)
	{
		this.Flags = flags;
		this.StopPredicate = null;
		this.ValidatePredicate = null;
	}

	public PathfindingRequestSettings(PathfindingFlags flags, PathfindingAStar.StopPredicate stopPredicate, PathfindingAStar.ValidatePredicate validatePredicate)
	{
		this.Flags = flags;
		this.StopPredicate = stopPredicate;
		this.ValidatePredicate = validatePredicate;
	}

	public static PathfindingRequestSettings Deserialize(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		// The int is cast straight back to the flags enum, mirroring the cast in Serialize.
		int flags = reader.ReadInt32();
		return new PathfindingRequestSettings((PathfindingFlags)flags);
	}

	public static void Serialize(BinaryWriter writer, PathfindingRequestSettings settings)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		writer.Write((int)settings.Flags);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Flags = serializer.SerializeAttribute<PathfindingFlags>("Flags", this.Flags);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
