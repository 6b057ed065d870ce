/*
 * Holds the identifiers and role needed to place one contender in a match group, and writes or
 * reads them as a fixed binary record.
 */
using System.IO;


public struct SquadronMatchContenderSetup {

    public GameEntityGUID ContenderGUID;
    public SquadronMatchGroup.GroupRole Role;
    public GameEntityGUID GroupGUID;

    public SquadronMatchContenderSetup(GameEntityGUID contenderGUID, GameEntityGUID groupGUID, SquadronMatchGroup.GroupRole role)
    {
        this.ContenderGUID = contenderGUID;
        this.Role = role;
        this.GroupGUID = groupGUID;
    }


    public static void PackContender(SquadronMatchContenderSetup contender, BinaryWriter writer)
    {
        // The record is contender GUID and group GUID as 64-bit values, then the role as a 32-bit
        // int, 20 bytes in all. UnpackContender must read in this same order.
        writer.Write((ulong)contender.ContenderGUID);
        writer.Write((ulong)contender.GroupGUID);
        writer.Write((int)contender.Role);
    }


    public static SquadronMatchContenderSetup UnpackContender(BinaryReader reader)
    {
        GameEntityGUID contenderGUID = (GameEntityGUID)reader.ReadUInt64();
        GameEntityGUID contenderGroupGUID = (GameEntityGUID)reader.ReadUInt64();
        SquadronMatchGroup.GroupRole role = (SquadronMatchGroup.GroupRole)reader.ReadInt32();

        return new SquadronMatchContenderSetup(contenderGUID, contenderGroupGUID, role);
    }
}
