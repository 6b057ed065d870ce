/*
 * Service exposing the ownership status of each constellation as a sequence.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
public interface IConstellationStatusManagementService : IService
{
	IEnumerable<IConstellationOwnershipStatus> ConstellationStatuses { get; }
}
