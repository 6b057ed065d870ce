/*
 * Internal lookup of a player controller by its StaticString id.
 */
using Cyrotor;

internal interface IPlayerControllerRepositoryControl
{
	PlayerController GetPlayerControllerById(StaticString id);
}
