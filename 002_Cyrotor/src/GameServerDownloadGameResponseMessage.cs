/*
 * Builds the server's reply to a download-game request and converts it to and from bytes. The
 * reply carries the raw bytes of a save file, a title and the kind of save that was requested. The
 * file-based constructors read the whole file into memory at once. Pack writes the save type as
 * one byte, then the title as a length-prefixed string, then a 32-bit length followed by the
 * bytes. Unpack reads the fields back in that same order.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerDownloadGameResponseMessage : GameServerMessage
{
    public GameClientDownloadGameMessage.SaveType RequestedSaveType
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    public byte[] Binary
    {
        get;
        set;
    }

    /// <summary>
    /// Used on the receiving side, where Unpack fills in every property afterwards.
    /// </summary>
    public GameServerDownloadGameResponseMessage() : base(GameServerMessageID.DownloadGameResponse)
    {
    }

    public GameServerDownloadGameResponseMessage(string filePath, GameClientDownloadGameMessage.SaveType requestedSaveType = GameClientDownloadGameMessage.SaveType.InitialGameState, string title = "") : base(GameServerMessageID.DownloadGameResponse)
    {
        // An empty path is rejected the same way as a null one, with ArgumentNullException in both
        // cases.
        if (string.IsNullOrEmpty(filePath))
        {
            throw new ArgumentNullException("filePath");
        }
        try
        {
            // Any IO exception from ReadAllBytes reaches the caller unchanged, because the catch
            // only rethrows.
            this.Binary = System.IO.File.ReadAllBytes(filePath);
        }
        catch
        {
            throw;
        }
        this.RequestedSaveType = requestedSaveType;
        this.Title = title;
    }

    public GameServerDownloadGameResponseMessage(GameSaveDescriptor gameSaveDescriptor, GameClientDownloadGameMessage.SaveType requestedSaveType = GameClientDownloadGameMessage.SaveType.InitialGameState, string title = "") : base(GameServerMessageID.DownloadGameResponse)
    {
        if (gameSaveDescriptor == null)
        {
            throw new ArgumentNullException("gameSaveDescriptor");
        }
        // A descriptor that exists but has no file name raises InvalidOperationException instead
        // of an argument exception.
        if (string.IsNullOrEmpty(gameSaveDescriptor.SourceFileName))
        {
            throw new InvalidOperationException("Game save descriptor source file name is either null or empty.");
        }
        try
        {
            this.Binary = System.IO.File.ReadAllBytes(gameSaveDescriptor.SourceFileName);
        }
        catch
        {
            throw;
        }
        this.RequestedSaveType = requestedSaveType;
        this.Title = title;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((byte)this.RequestedSaveType);
        writer.Write(this.Title);
        // A null Binary is written as a length of 0 with no bytes after it, so the stream has the
        // same shape as for an empty array.
        if (this.Binary != null)
        {
            writer.Write(this.Binary.Length);
            writer.Write(this.Binary);
        }
        else
        {
            writer.Write(0);
        }
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.RequestedSaveType = (GameClientDownloadGameMessage.SaveType)reader.ReadByte();
        this.Title = reader.ReadString();
        int binaryLength = reader.ReadInt32();
        // A length of zero or less becomes null, so an empty file sent by the server arrives as
        // null and not as an empty array.
        if (binaryLength > 0)
        {
            this.Binary = reader.ReadBytes(binaryLength);
        }
        else
        {
            this.Binary = null;
        }
    }
}
