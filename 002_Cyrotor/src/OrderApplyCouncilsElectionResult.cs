/*
 * Applies the results of council elections, one per star system, for a single empire. The outer
 * order writes a count and then lets each CouncilElectionResult pack its own star system GUID and
 * ElectionResult. The nested Pack and Unpack must therefore stay in step with the outer loop.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;

public class OrderApplyCouncilsElectionResult : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderApplyCouncilsElectionResult";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public List<CouncilElectionResult> CouncilElectionResults { get; private set; }

    public OrderApplyCouncilsElectionResult(int empireIndex, List<CouncilElectionResult> councilElectionResults) : base(empireIndex)
    {
        this.CouncilElectionResults = councilElectionResults;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.CouncilElectionResults.Count);
        for (int i = 0; i < this.CouncilElectionResults.Count; ++i)
            this.CouncilElectionResults[i].Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // The list is presized to the count that was read, then filled by unpacking fresh entries
        // in sequence. A count of zero gives an empty list.
        int count = reader.ReadInt32();
        this.CouncilElectionResults = new List<CouncilElectionResult>(count);
        for (int i = 0; i < count; ++i)
        {
            CouncilElectionResult item = new CouncilElectionResult();
            item.Unpack(reader);
            this.CouncilElectionResults.Add(item);
        }
    }

    /// <summary>
    /// Pairs a star system GUID with its ElectionResult. The outer Unpack calls the parameterless
    /// constructor and then fills the empty instance.
    /// </summary>
    public class CouncilElectionResult
    {
        
        public GameEntityGUID StarSystemGUID { get; private set; }

        
        public ElectionResult ElectionResult { get; private set; }
        
        public CouncilElectionResult()
        {
            // Empty.
        }

        public CouncilElectionResult(GameEntityGUID starSystemGUID, ElectionResult electionResult)
        {
            this.StarSystemGUID = starSystemGUID;
            this.ElectionResult = electionResult;
        }

        public void Pack(BinaryWriter writer)
        {
            writer.Write(this.StarSystemGUID);
            this.ElectionResult.Pack(writer);
        }

        /// <summary>
        /// Reads the GUID first and then hands the rest of the stream to a new ElectionResult,
        /// matching the order in which Pack writes them.
        /// </summary>
        public void Unpack(BinaryReader reader)
        {
            this.StarSystemGUID = reader.ReadUInt64();
            this.ElectionResult = new ElectionResult();
            this.ElectionResult.Unpack(reader);
        }
    }
}
