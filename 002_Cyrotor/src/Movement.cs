/*
 * Describes a trip between two nodes: start, goal, progress and pathfinding settings. It counts as
 * valid only while both endpoints are valid. It is saved in two ways: through the attribute and
 * element serializer, and through a binary reader and writer with a fixed field order. Release
 * clears the endpoints and progress but keeps the settings.
 */
using System;
using System.IO;

public class Movement : Cyrotor.Serialization.ISerializable, Cyrotor.IO.IBinarySerializable
{
  #region Constantes 

  public static readonly Cyrotor.StaticString FreeMovementDescriptorName = "TechnologyFreeMovement";

  public static readonly Cyrotor.StaticString WormholeDescriptorName = "TechnologyWormhole";

  #endregion

  #region Fields

  public NodePosition Start;

  public NodePosition Goal;

  public float Progress;

  public PathfindingRequestSettings Settings;

  #endregion

  public Movement ()
  {
    this.Start = NodePosition.Invalid;
    this.Goal = NodePosition.Invalid;
    // NaN marks that there is no progress; it is never equal to itself, so test it with
    // float.IsNaN rather than ==.
    this.Progress = float.NaN;
    this.Settings = default(PathfindingRequestSettings);
  }

  public Movement (NodePosition start, NodePosition goal, PathfindingRequestSettings settings, float progress)
  {
    this.Start = start;
    this.Goal = goal;
    this.Progress = progress;
    this.Settings = settings;
  }

  #region ISerializable

  public void SerializeAttributes (Cyrotor.Serialization.IAttributesSerializer serializer,
                                   Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    this.Start = serializer.SerializeAttribute<NodePosition>("Start", this.Start);
    this.Goal = serializer.SerializeAttribute<NodePosition>("Goal", this.Goal);
    this.Progress = serializer.SerializeAttribute<float>("Progress", this.Progress);
  }

  public void SerializeElements (Cyrotor.Serialization.IElementsSerializer serializer,
                                 Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    // Settings are saved as an element, apart from the three attributes above.
    this.Settings = serializer.SerializeElement<PathfindingRequestSettings>("PathfindingRequestSettings", this.Settings);
  }

  #endregion

  #region Properties

  public bool IsValid
  {
    get
    {
      // Progress plays no part in validity, so a NaN progress with valid endpoints still counts as
      // moving.
      return this.Start != NodePosition.Invalid && this.Goal != NodePosition.Invalid;
    }
  }

  #endregion

  #region Methods

  /// <summary>
  /// Settings are left untouched.
  /// </summary>
  public void Release ()
  {
    this.Start = NodePosition.Invalid;
    this.Goal = NodePosition.Invalid;
    this.Progress = float.NaN;
  }

  #endregion

  /// <summary>
  /// Reads in exactly the order Serialize writes, so changing either method requires changing the
  /// other.
  /// </summary>
  public void Deserialize (BinaryReader reader)
  {
    this.Start = NodePosition.Deserialize(reader);
    this.Goal = NodePosition.Deserialize(reader);
    this.Progress = reader.ReadSingle();
    this.Settings = PathfindingRequestSettings.Deserialize(reader);
  }

  public void Serialize (BinaryWriter writer)
  {
    NodePosition.Serialize(writer, this.Start);
    NodePosition.Serialize(writer, this.Goal);
    writer.Write(this.Progress);
    PathfindingRequestSettings.Serialize(writer, this.Settings);
  }

  public override string ToString ()
  {
    // Prints the start, then the percentage, then the goal; a progress of 0.5 shows as 50, and a
    // released movement shows NaN.
    return string.Format("{0}-({2}%)->{1}", new object[] { this.Start, this.Goal, this.Progress * 100f });
  }
}
