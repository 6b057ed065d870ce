/// <summary>
/// Exposes the player's encounter entity GUID and the selected play definition.
/// </summary>
public interface ISelectedEncounterPlayProvider
{
  GameEntityGUID PlayerEncounterEntityGUID { get; }

  EncounterPlayDefinition SelectedPlayerPlayDefinition { get; }
}
