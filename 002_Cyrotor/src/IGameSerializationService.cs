/*
 * Service contract for game saves. It holds the current GameSaveDescriptor and reports the save
 * file extension and format. It creates serializers over a MemoryStream, reads a named file out of
 * an Archive, and lists save descriptors. It also runs save, auto save, quick save, load, quick
 * load and delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public interface IGameSerializationService : IService
{
    GameSaveDescriptor GameSaveDescriptor { get; set; }

    string SaveFileExtension { get; }

    SerializationFormat SaveFileFormat { get; }

    Serializer CreateSerializer(MemoryStream stream, Serializer.SerializationMode mode, SerializationFormat format);

    /// <summary>
    /// Returns a bool and hands back both the stream and its SerializationFormat as out parameters.
    /// </summary>
    bool TryGetSaveFile(Archive archive, string fileName, out MemoryStream stream, out SerializationFormat format);

    IEnumerable<GameSaveDescriptor> GetAllGameSaveDescriptors(bool manualSavesOnly);

    IEnumerable<GameSaveDescriptor> GetGameSaveDescriptors(string path, bool manualSavesOnly);

    /// <summary>
    /// The completion and error callbacks are optional and default to null, just as in
    /// QuickSaveGame and SaveGame.
    /// </summary>
    void AutoSaveGame(Action<string> onCompletion = null, Action<Exception> exceptionHandler = null);

    void LoadGame(GameSaveDescriptor gameSaveDescriptor);

    GameSaveDescriptor RetrieveGameSaveDescriptor(string archiveFilePath);

    void QuickLoadGame();

    void QuickSaveGame(Action<string> onCompletion = null, Action<Exception> exceptionHandler = null);

    /// <summary>
    /// gameSaveOptions defaults to GameSaveOptions.None, so a two-argument call passes None along
    /// with null callbacks.
    /// </summary>
    void SaveGame(string saveTitle, string fileName, GameSaveOptions gameSaveOptions = GameSaveOptions.None, Action<string> onCompletion = null, Action<Exception> exceptionHandler = null);

    /// <summary>
    /// withExtension defaults to true.
    /// </summary>
    string BuildSaveFilePath(string saveTitle, bool withExtension = true);

    void DeleteSave(GameSaveDescriptor gameSaveDescriptor);

    int ProcessIncremental(string path, string fileNameWithoutExtension);
}
