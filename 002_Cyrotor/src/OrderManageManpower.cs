/*
 * Asks an empire to perform one or more manpower operations, built either as a single upgrade or
 * as per-troop-type redistributions, and carries the resulting resource cost. Each operation is
 * serialized behind its OperationId, so Unpack can recreate the right concrete type before letting
 * it unpack its own data. The cost travels as name and amount pairs. Null arrays are written as a
 * count of 0, and a count of 0 or less on read leaves the property untouched.
 */
#region Using Directives

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion

public class OrderManageManpower : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfDefense/OrderManageManpower";

    #endregion

    #region Constructors and Destructors

    public OrderManageManpower(int empireIndex, ManpowerOperation[] operations)
        : base(empireIndex)
    {
        this.Operations = operations;
    }

    /// <summary>
    /// Wraps a single upgrade built from the operation text. Its cost is computed against the
    /// empire at empireIndex only when a game service and a game are available; otherwise the
    /// upgrade is stored without a computed cost.
    /// </summary>
    public OrderManageManpower(int empireIndex, string operation)
        : base(empireIndex)
    {
        ManpowerOperation[] operations = new ManpowerOperation[1];
        ManpowerUpgrade upgrade = new ManpowerUpgrade(operation);
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game != null)
        {
            upgrade.ComputeCost((gameService.Game as global::Game).Empires[empireIndex], true);
        }

        operations[0] = upgrade;
        this.Operations = operations;
    }

    /// <summary>
    /// Creates one redistribution per troop type whose delta is non-zero, each with its cost
    /// computed for the empire. For example, deltas of 5, 0 and -2 yield two operations, infantry
    /// then plane, and all zeros yield an empty array. This constructor needs the game service and
    /// its game to be present.
    /// </summary>
    public OrderManageManpower(int empireIndex, float infantryDelta, float tankDelta, float planeDelta)
        : base(empireIndex)
    {
        IGameService gameService = Services.GetService<IGameService>();
        List<ManpowerOperation> operations = new List<ManpowerOperation>();
        if (infantryDelta != 0)
        {
            ManpowerRedistribution infanteryRedistribution = new ManpowerRedistribution();
            infanteryRedistribution.SetDelta(GroundBattleTroopType.Infantry, infantryDelta);
            infanteryRedistribution.ComputeCost((gameService.Game as global::Game).Empires[empireIndex], true);
            operations.Add(infanteryRedistribution);
        }

        if (tankDelta != 0)
        {
            ManpowerRedistribution tankRedistribution = new ManpowerRedistribution();
            tankRedistribution.SetDelta(GroundBattleTroopType.Tank, tankDelta);
            tankRedistribution.ComputeCost((gameService.Game as global::Game).Empires[empireIndex], true);
            operations.Add(tankRedistribution);
        }

        if (planeDelta != 0)
        {
            ManpowerRedistribution plainRedistribution = new ManpowerRedistribution();
            plainRedistribution.SetDelta(GroundBattleTroopType.Plane, planeDelta);
            plainRedistribution.ComputeCost((gameService.Game as global::Game).Empires[empireIndex], true);
            operations.Add(plainRedistribution);
        }

        this.Operations = operations.ToArray();
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public ManpowerOperation[] Operations { get; set; }

    [Order.Flow(Order.Control.RepeatAllowed | Order.Control.Return)]
    public ConstructionResourceStock[] Cost { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Each operation is written as its OperationId followed by its own Pack output. Elements of a
    /// non-null Operations array must themselves be non-null.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Operations != null ? this.Operations.Length : 0);
        if (this.Operations != null)
        {
            for (int index = 0; index < this.Operations.Length; index++)
            {
                ManpowerOperation operation = this.Operations[index];
                writer.Write(operation.OperationId);
                operation.Pack(writer);
            }
        }

        writer.Write(this.Cost != null ? this.Cost.Length : 0);
        if (this.Cost != null)
        {
            for (int index = 0; index < this.Cost.Length; index++)
            {
                ConstructionResourceStock stock = this.Cost[index];
                writer.Write(stock.PropertyName);
                writer.Write(stock.Stock);
            }
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Validated at 4 bytes per operation, the size of the id that precedes each one.
        int count = ReadCount(reader, sizeof(int));
        if (count > 0)
        {
            this.Operations = new ManpowerOperation[count];
            for (int index = 0; index < count; index++)
            {
                ManpowerOperation operation = null;
                int operationId = reader.ReadInt32();
                // The id picks the concrete type. Any id other than the two known ones throws
                // InvalidDataException, because the rest of the stream cannot be parsed without
                // knowing the type.
                if (ManpowerRedistribution.Id == operationId)
                {
                    operation = new ManpowerRedistribution();
                }
                else if (ManpowerUpgrade.Id == operationId)
                {
                    operation = new ManpowerUpgrade();
                }
                else
                {
                    throw new InvalidDataException("Unknown manpower operation id.");
                }

                operation.Unpack(reader);
                this.Operations[index] = operation;
            }
        }

        // Each stock needs at least 5 bytes: one length byte for an empty name plus a 4-byte
        // float. That is the smallest size per element the check can assume.
        int stockCount = ReadCount(reader, sizeof(byte) + sizeof(float));
        if (stockCount > 0)
        {
            this.Cost = new ConstructionResourceStock[stockCount];
            for (int index = 0; index < stockCount; index++)
            {
                // The name is read before the amount, matching Pack. C# evaluates arguments left
                // to right, so this order is guaranteed.
                this.Cost[index] = new ConstructionResourceStock(reader.ReadString(), reader.ReadSingle());
            }
        }
    }

    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new InvalidDataException("Element count exceeds the remaining data.");
        }

        return count;
    }

    #endregion
}
