/*
 * Service with one call that refreshes game node visibility.
 */
using Cyrotor.Unity.Framework;

public interface INodesVisibilityManagementService : IService
{
	void RefreshGameNodesVisibility();
}
