// Stand-in for the AI module's snapshot specification (namespace Cyrotor.AI.Common.IO.Contract): one member
// of an AI snapshot and the gameplay member it is filled from.
using Cyrotor.AI.Common.IO.Sync;

namespace Cyrotor.AI.Common.IO.Contract
{
    public class SnapshotSpecification
    {
        /// <summary>
        /// A field or property of the AI snapshot type.
        /// </summary>
        public string SnapshotMember { get; set; }

        /// <summary>
        /// A field or property of the gameplay type, or a dotted path of them ("Empire.Index").
        /// </summary>
        public string GameplayMember { get; set; }

        /// <summary>
        /// The synchronizations that copy this member.
        /// </summary>
        public SyncContract.SynchronizationTypeFlag Flags { get; set; }
    }
}
